using UnityEngine;

/// <summary>
/// Hero item click. Class created so the selectable items can still have a collider placed on the item without the standard blue flash that happens when you enable the mouseover flash.
/// </summary>
public class HeroItemClick: MonoBehaviour
{
	public delegate void OnClickFunction();
	public delegate void OnOverFunction();
	public delegate void OnOutFunction();
	
	private OnClickFunction onClick = null;
	private OnOverFunction onOver = null;
	private OnOutFunction onOut = null;
	
	/// <summary>
	/// Any callback may be null, and the matching mouse event is then ignored.
	/// </summary>
	public void init(OnClickFunction onClick, OnOverFunction onOver, OnOutFunction onOut)
	{
		this.onClick = onClick;
		this.onOver = onOver;
		this.onOut = onOut;
	}
	
	private void OnMouseOver ()
	{
		if (onOver != null)
			onOver();
	}
	
	private void OnMouseExit ()
	{
		if (onOut != null)
			onOut();
	}
	
	/// <summary>
	/// Fires on mouse release over the collider, not on press.
	/// </summary>
	private void OnMouseUp ()
	{
		if (onClick != null)
			onClick();	
	}
}
