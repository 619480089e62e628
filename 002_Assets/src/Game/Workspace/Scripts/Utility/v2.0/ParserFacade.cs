/*
 * Fetches and casts its assetBundleParserFacade child before the base init runs.
 */
using UnityEngine;
using System.Xml.Serialization;

public class ParserFacade : TreeItem
{
	public AssetBundleParserFacade assetBundleParserFacade;
	
	public override void init()
	{
		assetBundleParserFacade	= (AssetBundleParserFacade)getItem("assetBundleParserFacade");
		base.init();
	}
}
