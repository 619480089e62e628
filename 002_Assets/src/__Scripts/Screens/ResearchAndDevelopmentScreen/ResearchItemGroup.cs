/*
 * Lays out research item buttons in a titled grid. The constructor works out how many columns fit
 * the view width, and addItem places each new item in the next free cell, row by row, and updates
 * the grid's total height.
 */
using UnityEngine;
using System.Collections.Generic;

public class ResearchItem
{
	public string heroItemId;
	public Rect boxCoOrds;
	public HeroItem heroItem;
	public bool hasEmphasis;
	
	public ResearchItem(string heroItemId, Rect boxCoOrds, HeroItem heroItem)
	{
		this.heroItemId = heroItemId;
		this.boxCoOrds = boxCoOrds;
		this.heroItem = heroItem;
	}
}

public class ResearchItemGroup
{
	public string id;
	public TextFieldSuperclass groupTitle;
	public List<ResearchItem> researchItems;
	
	public Vector2 buttonSize;
	public float totalButtonHeight;
	
	private float numBtnsWide;
	
	private HeroItemFacade hiFacade;
	
	
	public ResearchItemGroup(string id, string groupName, string screenName, string skinPath, Vector2 buttonSize, float viewWidth)
	{
		this.id = id;
		this.buttonSize = buttonSize;
		
		groupTitle = ScriptableObject.CreateInstance(typeof(TextFieldSuperclass)) as TextFieldSuperclass;
		groupTitle.init(id, groupName, screenName, new Rect(0, 0, 242, 24), string.Empty, skinPath, "itemDividerLbl");
		groupTitle.initLocalisation();
		
		numBtnsWide = Mathf.FloorToInt(viewWidth / buttonSize.x);
		
		researchItems = new List<ResearchItem>();
		
		hiFacade = FacadeManager.dataFacade.heroItemFacade;
	}
	
	public void addItem(string itemName)
	{
		// The cell comes from the count before the add. With 3 columns and 80 by 90 buttons, the
		// fifth item (count 4) goes to x 80, y 90, and totalButtonHeight becomes ceil(5 / 3) * 90
		// = 180.
		float x = (researchItems.Count % numBtnsWide) * buttonSize.x;
		float y = Mathf.Floor(researchItems.Count / numBtnsWide ) * buttonSize.y;
		
		totalButtonHeight = Mathf.Ceil((researchItems.Count+1) / numBtnsWide) * buttonSize.y;
		
		researchItems.Add(new ResearchItem(itemName, new Rect(x,y, buttonSize.x, buttonSize.y), hiFacade[itemName]));
	}
}
