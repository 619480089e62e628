/*
 * Fetches its itemFacade and parserFacade children by id, casting each, before the base init runs.
 */
using UnityEngine;
using System.Xml.Serialization;

public class ItemProviderFacade : TreeItem
{
	public ItemFacade itemFacade;
	public ParserFacade parserFacade;
	
	public override void init()
	{
		itemFacade		= (ItemFacade)getItem("itemFacade");
		parserFacade	= (ParserFacade)getItem("parserFacade");
		base.init();
	}
}
