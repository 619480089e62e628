/*
 * Builds an AttackItem for each entry under the long-ranged, short-ranged and melee attack
 * prototypes when the tree is initialised, and serves the items by entry id.
 */
using UnityEngine;
using System.Collections.Generic;

public class AttackFacade : TreeItem
{
	/// <summary>
	/// Keys are entry ids across all three categories; Dictionary.Add throws if two entries share
	/// an id.
	/// </summary>
	Dictionary<string, AttackItem> attackItems = new Dictionary<string, AttackItem>();
	
	public override void init() {
		base.init();
		
		parseAttackType("longRanged", AttackType.LongRange);
		parseAttackType("shortRanged", AttackType.ShortRange);
		parseAttackType("melee", AttackType.Melee);
	}
	
	private void parseAttackType(string attackType, AttackType type) {
		// Reads prototypes.attacks.<category> from the facade manager.
		TreeItem attackTypeTree = FacadeManager.Instance.getItem("prototypes.attacks." + attackType) as TreeItem;

		foreach(TreeItem child in attackTypeTree.items) {
			createAttackItem(child, type);
		}
	}
	
	private void createAttackItem(TreeItem attackTreeItem, AttackType type) {
		AttackItem item = new AttackItem(attackTreeItem, type);

		attackItems.Add(attackTreeItem.getId(), item);
	}
	
	public AttackItem this[string id] {
		get {
			// An unknown id gives null.
			return attackItems.ContainsKey(id) ? attackItems[id] : null;
		}
	}

	public override void receiveEvent(TreeItem treeItem) {
		// Every event type falls to the default case and is ignored.
		string eventType = treeItem.getItem("event").Value.String;
		switch (eventType)
		{
		default:
			break;
		}
	}
}
