/*
 * Gives indexed access to twelve colour nodes, color0 to color11, stored as strings; init must run
 * before use because it fills the lookup array. Writes go to the node first and then to the
 * registered avatar, so matching connectors are recoloured.
 */
using ZALVITIA;
using UnityEngine;

/**
*<p>
*	<h3>DESCRIPTION:</h3>
*	Implementation of the facade pattern to allow easy access of the game data. Is contained within the DataFacade.
*</p>
*@see ZALVITIA.TreeItem;
*/
public class ColorPaletteFacade : TreeItem
{
	private const int NUM_COLORS = 12;
	//Easier lookup
	private TreeItem[] colors = new TreeItem[NUM_COLORS];
	//Reference to Avatar for call back
	private Avatar avatar;

	public override void init ()
	{
		colors [0] = getItem ("color0");
		colors [1] = getItem ("color1");
		colors [2] = getItem ("color2");
		colors [3] = getItem ("color3");
		colors [4] = getItem ("color4");
		colors [5] = getItem ("color5");
		colors [6] = getItem ("color6");
		colors [7] = getItem ("color7");
		colors [8] = getItem ("color8");
		colors [9] = getItem ("color9");
		colors [10] = getItem ("color10");
		colors [11] = getItem ("color11");
	}

	public void setAvatar (Avatar _avatar)
	{
		avatar = _avatar;
	}

	public void setColor (int index, string colorString)
	{
		// Out-of-range indices are ignored, and the avatar is not notified.
		if(index < 0 || index >= NUM_COLORS )
			return;
		colors[index].Value.String = colorString;
		if ( avatar != null)
			avatar.changeSlotColor (index, colorString);
	}
	
	public void setColor (int index, Color color)
	{
		setColor(index, HeroItemComponent.getStringFromColor(color));
	}

	public TreeItem getColorItem (int index)
	{
		if(index < 0 || index >= NUM_COLORS )
			return null;
		return colors[index];
	}

	/// <summary>
	/// An out-of-range index reads as black here and as "0,0,0" from getColorString.
	/// </summary>
	public Color getColor (int index)
	{
		if(index < 0 || index >= NUM_COLORS )
			return Color.black;
		return HeroItemComponent.getColorFromItem (colors [index]);
	}

	public string getColorString (int index)
	{
		if(index < 0 || index >= NUM_COLORS )
			return "0,0,0";
		return colors [index].Value.String;
	}
}
