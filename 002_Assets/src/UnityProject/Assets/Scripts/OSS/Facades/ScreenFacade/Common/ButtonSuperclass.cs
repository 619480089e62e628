/*
 * Holds and draws one GUI button. init stores its layout, label, skin path, style name and press
 * callback, and initLocalisation can fill an empty label from the localisation tree. The setters
 * only change flags. onGUI, called on each GUI pass, reads those flags to draw the button, and on
 * a click plays the press sound and then calls the callback with this button.
 */
using UnityEngine;
using UI = UnityEngine;

public class ButtonSuperclass : UI.ScriptableObject
{
	public delegate void ReturnFunction( ButtonSuperclass btnPressed );

	public	string	name;
	public	Rect	containingBox;
	public	string	labelText;
	public	string	guiStyleName;
	public	string	skinPath;
	public	string	ButtonPressAudioClip = "button_click";	/// SFX played on press, null for none
	protected string groupName;
	protected string screenName;
	
	public	bool	isVisible;
	public	bool	isLocked;
	public	bool	isMoving;
	public	bool	hasEmphasis;
	protected bool	isForcedOver;
	
	private ReturnFunction onPress;
	
	public void init( string name, string groupName, string screenName, Rect box, string labelText, string skinPath, string guiStyleName, ReturnFunction onPress )
	{
		this.name				= name;
		this.containingBox		= box;
		this.guiStyleName		= guiStyleName;
		this.skinPath			= skinPath;
		this.screenName			= screenName;
		this.groupName			= groupName;
		this.labelText			= labelText;
		this.onPress			= onPress;
	}

	public virtual void initLocalisation()
	{
		if(  labelText == null || labelText.Length == 0  )
		{
			// For example, screen "menu", group "main" and name "play" give the key
			// "localisation.menu.main.play".
			TreeItem localisedText = FacadeManager.Instance.getItem( "localisation." + screenName + "." + groupName + "." + name );
			if ( localisedText != null && localisedText.Value.String != null && localisedText.Value.String.Length != 0 )
			{
				labelText = localisedText.Value.String;			
			}
			else
			{
				// The fallback is a single space rather than an empty string, so the label is no
				// longer empty and later calls skip the lookup.
				labelText = " ";
			}
		}
	}
	public void setVisiblity( bool isShowing )
	{
		isVisible = isShowing;
	}
	public void setLock( bool isLocked )
	{
		this.isLocked = isLocked;
	}
	public void addEmphasis()
	{
		hasEmphasis = true;
	}
	public void removeEmphasis()
	{
		hasEmphasis = false;
	}
	// Draws the button as if the mouse were over it (keyboard focus)
	public void forceButtonIntoOverState()
	{
		isForcedOver = true;
	}
	public void forceButtonIntoNormalState()
	{
		isForcedOver = false;
	}
	public void update( int elapsedTime )
	{

	}

	public void onGUI()
	{
		if( isVisible == false )
		{
			return;
		}
		
		// The skin must be set first, because the string-to-GUIStyle conversion on the next line
		// looks the style up in the current GUI.skin.
		UI.GUI.skin = FacadeManager.Instance.getItem( skinPath ).Value.GUISkin;
		GUIStyle style = guiStyleName;
		if ( isForcedOver )
		{
			// The style is copied so that giving it the hover look does not change the skin's
			// shared style for other buttons.
			style = new GUIStyle( style );
			style.normal = style.hover;
		}
		
		// Emphasis: an enlarged copy of the button behind it
		if ( hasEmphasis )
		{
			// This adds a 10% margin on each side: box (100, 50, 200, 40) gives (80, 46, 240, 48).
			Rect emphasisRect = new Rect( containingBox.x - containingBox.width*0.1f, containingBox.y - containingBox.height*0.1f, containingBox.width*1.2f, containingBox.height*1.2f );
			GUI.Label( emphasisRect, string.Empty, style );
		}
		
		if ( GUI.Button( containingBox, labelText, style ) )
		{
			FacadeManager.audioFacade.PlaySFX( ButtonPressAudioClip );
			onPress( this );
		}
	}
}
