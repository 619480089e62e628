/*
 * Groups NPCs by their enemyType string and hands out attack positions. Add files an NPC under its
 * type and returns its node, which the caller passes back to Remove. Reassign works on each type
 * separately: it drops destroyed entries, clears every position, then gives each ring node, ring
 * by ring, to the nearest unassigned NPC that can see its target.
 */
using UnityEngine;
using System.Collections.Generic;

public class NPCCrowdController {

	private Dictionary<string, LinkedList<NPCController>> npcLists = new Dictionary<string, LinkedList<NPCController>>();
	/// <summary>
	/// Scratch list shared across types; it is cleared at the start of each type's pass.
	/// </summary>
	private LinkedList<NPCController> tempList = new LinkedList<NPCController>();

	private static NPCCrowdController crowdController = new NPCCrowdController();
	public static NPCCrowdController Instance {
		get {
			return crowdController;
		}
	}

	public LinkedListNode<NPCController> Add(NPCController npc) {
		LinkedList<NPCController> list;
		if(!npcLists.ContainsKey(npc.enemyType)) {
			list = new LinkedList<NPCController>();
			npcLists.Add(npc.enemyType, list);
		} else {
			list = npcLists[npc.enemyType];
		}
		LinkedListNode<NPCController> newNode = new LinkedListNode<NPCController>(npc);
		list.AddLast(newNode);
		return newNode;
	}
	
	/// <summary>
	/// Returns quietly if the NPC's type was never registered or the NPC is not in that list.
	/// </summary>
	public void Remove(LinkedListNode<NPCController> npcNode) {
		if(!npcLists.ContainsKey(npcNode.Value.enemyType))
			return;
		if(!npcLists[npcNode.Value.enemyType].Contains(npcNode.Value))
			return;
		npcLists[npcNode.Value.enemyType].Remove(npcNode);
	}

	public void Reassign(EnemyPositioning enemyPositioning) {
		foreach(LinkedList<NPCController> list in npcLists.Values) {
			// Entries whose NPC now compares equal to null, as destroyed Unity objects do, are
			// dropped before any position is set.
			RemoveNullsFromList(list);
			
			// Build temp list with npcs with line of sight
			tempList.Clear();
			// Reset attack positions
			foreach(NPCController npc in list) {
				npc.SetAttackPosition(null);
				if(npc.canSeeTarget)
					tempList.AddLast(npc);
			}
			
			// Figure out closest npcs for each node
			for(int ringIndex = 0; ringIndex < enemyPositioning.RingCount && tempList.Count > 0; ringIndex++) {
				int numberOfRingNodes = enemyPositioning.GetNumRingNodes(ringIndex);
				for(int ringPositionIndex = 0; ringPositionIndex < numberOfRingNodes && tempList.Count > 0; ringPositionIndex++) {
					
					LinkedListNode<NPCController> currentNPCNode = tempList.First;
					Transform nodeTransform = enemyPositioning.GetRingNodeTransform(ringIndex, ringPositionIndex);
					LinkedListNode<NPCController> closestNPCNode = null;
					float closestNPCDistance = float.MaxValue; 
					
					while(currentNPCNode != null) {
						// Squared distance keeps the same order as real distance: 3 and 4 become 9
						// and 16.
						float npcDistance = (currentNPCNode.Value.gameObject.transform.position - nodeTransform.position).sqrMagnitude;
						if(npcDistance < closestNPCDistance) {
							closestNPCNode = currentNPCNode;
							closestNPCDistance = npcDistance;
						}
						
						currentNPCNode = currentNPCNode.Next;
					}
					
					if(closestNPCNode != null) {
						closestNPCNode.Value.SetAttackPosition(nodeTransform);
						// Removing the winner gives each NPC at most one node. Once tempList
						// empties, the remaining nodes go unused.
						tempList.Remove(closestNPCNode);
					}
				}
			}
		}
	}

	private void RemoveNullsFromList(LinkedList<NPCController> list) {
		LinkedListNode<NPCController> currentNPC = list.First;
		while(currentNPC != null) {
			// Next is read first because a removed node's Next becomes null.
			LinkedListNode<NPCController> nextNPC = currentNPC.Next;
			if(currentNPC.Value == null) {
				list.Remove(currentNPC);
			}
			currentNPC = nextNPC;
		}
	}
}
