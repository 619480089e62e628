/*
 * Holds the state of a scroll bar: its box, current value, size, the top and bottom values of its
 * range, visibility and lock flags, and the skin path and style name. Nothing in it draws or reads
 * input. init copies its arguments into the fields. move repositions the box without changing its
 * width or height.
 */
using UnityEngine;
using UI = UnityEngine;

public class ScrollBarSuperclass : UI.ScriptableObject
{
	public	string	name;
	public	Rect	containingBox;
	public	float	scrollBarValue;
	public	float	size;
	public	float	topValue;
	public	float	bottomValue;
	public	string	guiStyleName;
	public	string	skinPath;
	
	public	bool	isVisible;
	public	bool	isLocked;
	
	public void init( string name, string groupName, string screenName, Rect box, float scrollBarValue, float size, float topValue, float bottomValue, string skinPath, string guiStyleName )
	{
		this.name				= name;
		this.containingBox		= box;
		this.scrollBarValue		= scrollBarValue;
		this.size				= size;
		this.topValue			= topValue;
		this.bottomValue		= bottomValue;
		this.guiStyleName		= guiStyleName;
		this.skinPath			= skinPath;
	}


	public void setVisiblity(bool isShowing)
	{
		isVisible = isShowing;
	}
	public void setLock( bool isLocked )
	{
		this.isLocked = isLocked;
	}
	public void move( float xPos, float yPos )
	{                
		containingBox.x = xPos;
		containingBox.y = yPos;
	}
	void update( int elapsedTime )
	{

	}
}
