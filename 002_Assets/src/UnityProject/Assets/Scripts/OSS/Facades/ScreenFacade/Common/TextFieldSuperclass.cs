/*
 * Draws a fixed, non-editable label with Unity's immediate-mode GUI. init stores its names, box,
 * text and skin lookup data. initLocalisation fills an empty label from the localisation tree
 * under "localisation.<screenName>.<groupName>.<name>", falling back to a single space; a label
 * given to init is kept. onGUI draws nothing while invisible and otherwise sets the skin from the
 * tree and draws the label.
 */
using UnityEngine;
using UI = UnityEngine;

public class TextFieldSuperclass : UI.ScriptableObject
{
	public	string	name;
	public	Rect	containingBox;
	public	string	labelText;
	public	string	guiStyleName;
	public	string	skinPath;
	protected string groupName;
	protected string screenName;
	
	public	bool	isVisible;
	public	bool	isLocked;
	public	bool	isMoving;
	
	public void init( string name, string groupName, string screenName, Rect box, string labelText, string skinPath, string guiStyleName )
	{
		this.name				= name;
		this.containingBox		= box;
		this.guiStyleName		= guiStyleName;
		this.skinPath			= skinPath;
		this.screenName			= screenName;
		this.groupName			= groupName;
		this.labelText			= labelText;
	}

	public virtual void initLocalisation()
	{
		if(  labelText == null || labelText.Length == 0  )
		{
			TreeItem localisedErrorText = FacadeManager.Instance.getItem( "localisation." + screenName + "." + groupName + "." + name );
			if ( localisedErrorText != null && localisedErrorText.Value.String != null && localisedErrorText.Value.String.Length != 0 )
			{
				labelText = localisedErrorText.Value.String;			
			}
			else
			{
				labelText = " ";
			}
		}
	}
	public void setVisiblity(bool isShowing)
	{
		isVisible = isShowing;
	}
	public void setLock( bool isLocked )
	{
		this.isLocked = isLocked;
	}
	void update( int elapsedTime )
	{

	}


	public void onGUI()
	{
		if( isVisible == false )
		{
			return;
		}
    
		// GUI.skin is global, so the skin set here stays in force for controls drawn after this
		// label in the same pass.
		UI.GUI.skin = FacadeManager.Instance.getItem( skinPath ).Value.GUISkin;
		GUI.SetNextControlName( name );
		GUI.Label( containingBox, labelText, guiStyleName );
	}
}
