using UnityEngine;
using System;
using System.Xml;


public class HeroPointsFacade : TreeItem 
{
	private static string HERO_KEY = "heropoints";
	private TreeItem validCodeItem;
	private TreeItem earnedItem;
	public int currentHeroPoints;
	private static string MULTIPLIER_KEY = "multiplier";
	
	public HeroPointsFacade()
	{
		
	}
	
	public float heroPointsMultiplier {
		get {
			// The multiplier lives in SafeMemory under its key, not in a field.
			return SafeMemory.Instance.GetFloat(MULTIPLIER_KEY);
		}
	}
	
	public bool doMultiplyValidCodeHeroPoints {
		get {
			return (validCodeItem == null ? false : validCodeItem.Value.Bool);
		}
	}
	
	public bool doMultiplyEarnedHeroPoints {
		get {
			return (earnedItem == null ? false : earnedItem.Value.Bool);
		}
	}
	
	public override void init ()
	{
		base.init ();
		TreeItem gpm = FacadeManager.Instance.getItem("config.gamePoints.gamePointsMultiplier");
		TreeItem cv  = FacadeManager.Instance.getItem("config.gamePoints.doApplyMultiplierToGamePointsFromValidatedCodes");
		TreeItem ge  = FacadeManager.Instance.getItem("config.gamePoints.doApplyMultiplierToGamePointsEarnedThroughGameplay");
		
		// A missing config entry means the multiplier is 1.
		if (gpm == null) { // Default multipliers to 1.0
			SafeMemory.Instance.SetFloat(MULTIPLIER_KEY, 1);
		}
		else { // Set it from the file
			SafeMemory.Instance.SetFloat(MULTIPLIER_KEY, gpm.Value.Float);
		}
		// Missing flags make both multiply checks read false.
		validCodeItem = cv;
		earnedItem = ge;
		
		refreshHeroPointsFromXML();
	}
	
	//sets the hero points from the XML data as soon as the gameitem is loaded
	public void refreshHeroPointsFromXML()
	{
		TreeItem heroPointsItem = getItem(HERO_KEY);
		// With no saved value, SafeMemory and currentHeroPoints stay as they were.
		if (heroPointsItem == null)
		{
			return;
		}
	
		currentHeroPoints = heroPointsItem.Value.Int;
		SafeMemory.Instance.SetInt(HERO_KEY, heroPointsItem.Value.Int);
	}
	
	// Add the amount of HeroPoints Earned through gameplay, considering that those are multiplied by the gamePointsMultiplier.
	public void addHeroPointsEarnedThroughGamePlay (int pointsToAdd) {
		if (doMultiplyEarnedHeroPoints) {
			// Mathf rounds halves to even. For example, 7 points at 1.5 gives 10.5, which becomes
			// 10.
			addHeroPoints (Mathf.RoundToInt(pointsToAdd * heroPointsMultiplier));
		}
		else {
			addHeroPoints(pointsToAdd);
		}
	}
	
	// Add the mathematical sum amount of hero points.	
	public void addHeroPoints(int pointsToAdd)
	{	
		// SafeMemory holds the balance; currentHeroPoints is a copy refreshed after each change.
		SafeMemory.Instance.AddToInt(HERO_KEY, pointsToAdd);
		currentHeroPoints = SafeMemory.Instance.GetInt(HERO_KEY);
	}
	
	public bool spendHeroPoints(int pointsToSpend)
	{
		// Re-read first so the check uses the stored balance. Spending the exact balance succeeds
		// and leaves 0.
		currentHeroPoints = SafeMemory.Instance.GetInt(HERO_KEY);
		if(currentHeroPoints < pointsToSpend)
			return false;
		SafeMemory.Instance.AddToInt(HERO_KEY, -pointsToSpend);
		currentHeroPoints -= pointsToSpend;
		return true;
	}
	
	//Listens for incoming events signalling to increment the hero points.
	public override void receiveEvent(TreeItem treeItem)
	{	
		// Event items must carry an "event" child. Points from this event are never multiplied.
		string evt = treeItem.getItem("event").Value.String;
		switch(evt)
		{
			case "incrementHeroPoints":
				addHeroPoints(treeItem.getItem("points").Value.Int);
				break;
			default:
				break;
		}
	}
	
	//Prepares the amount of hero points to save
	public override XmlElement getItemXMLData(XmlDocument doc)
	{
		// Only the heropoints attribute is written, read from SafeMemory.
		XmlElement elemTI = doc.CreateElement(getId());
		elemTI.SetAttribute(HERO_KEY, SafeMemory.Instance.GetInt(HERO_KEY) + string.Empty);
		return elemTI;
	}
	
	//Sets the flag to save the hero points to XML save file
	protected override bool setDoSave()
	{
		// Hero points are always saved.
		doSave = true;
		return true;
	}
}
