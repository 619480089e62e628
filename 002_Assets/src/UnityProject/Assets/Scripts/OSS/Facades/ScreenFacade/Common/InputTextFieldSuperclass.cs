/*
 * Implements an editable single-line text field drawn with Unity's immediate-mode GUI. init stores
 * names, layout and skin lookup data. initLocalisation then resolves the placeholder text, from
 * the localisation tree when none was given, and remembers it in startingText. Each onGUI pass
 * detects a fresh gain of focus to clear an untouched placeholder. It then draws either an
 * editable field or, when locked, a label, and accepts edits according to the optional regex set
 * by setTextFieldInputRules.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;
using UI = UnityEngine;

public class InputTextFieldSuperclass : UI.ScriptableObject
{
	public	string		name;
	public	Rect		containingBox;
	public	string		currentText;
	protected	string		startingText;
	protected	string		groupName;
	protected	string		screenName;
	public	string		guiStyleName;
	public	string		skinPath;

	public	bool		isVisible;
	public	bool		isLocked;
	public	bool		isMoving;
	protected	float		moveX;
	protected	float		moveY;
	protected	float		moveSpeedX;
	protected	float		moveSpeedY;
	
	protected Regex		regExp;				/// Reg-Ex used when verifying input
	protected bool		doDenyInvalidInput;	/// Do not accept input that does not match the reg-ex

	/// <summary>
	/// Name of the focused control at the end of the previous onGUI pass. Comparing against it
	/// turns the focus state into a one-off gain-of-focus event.
	/// </summary>
	protected string previousControlName;
	
	public void init( string name, string groupName, string screenName, Rect box, string startingText, string skinPath, string guiStyleName )
	{
		this.name 			= name;
		this.containingBox	= box;
		this.guiStyleName 	= guiStyleName;
		this.screenName		= screenName;
		this.groupName		= groupName;
		this.skinPath		= skinPath;
		this.startingText	= startingText;
	}

    
    public virtual void initLocalisation()
    {
        // The key is "localisation.<screenName>.<groupName>.<name>"; a missing or empty entry
        // falls back to a single space.
        if ( startingText == null || startingText.Length == 0  )
	    {
		    TreeItem localisedErrorText = FacadeManager.Instance.getItem( "localisation." + screenName + "." + groupName + "." + name );
		    if ( localisedErrorText != null && localisedErrorText.Value.String != null && localisedErrorText.Value.String.Length != 0 )
		    {
			    currentText = localisedErrorText.Value.String;			
		    }
		    else
		    {
			    currentText = " ";
		    }
	    }
	    else
	    {
		    currentText = startingText;
	    }
	    // Recorded so onGainFocus can tell untouched placeholder text from user input. A later
	    // call resets currentText to this recorded value.
	    startingText = currentText;
    }
	
	public virtual void setTextFieldInputRules( Regex regExp, bool doDenyInvalidInput )
	{
		this.regExp					= regExp;
		this.doDenyInvalidInput		= doDenyInvalidInput;

		// Existing text that breaks the new rules is cleared only when invalid input is being
		// refused.
		if ( doDenyInvalidInput &&
			!isContentValid( currentText ) )
		{
			if ( UnityEngine.Debug.isDebugBuild )
			{
				UnityEngine.Debug.Log( "Text [" + currentText + "] on [" + name + "] was not allowed by new ruleset [" + regExp + "]" );
			}
			currentText = string.Empty;
		}
	}
	public virtual bool isTextFieldValid()
	{
		return isContentValid( currentText );
	}
	protected bool isContentValid( string content )
	{
		// With no regex, everything is accepted. IsMatch succeeds on a match anywhere in the
		// string unless the pattern is anchored.
		if ( regExp == null )
			return true;

		return regExp.IsMatch( content );
	}

	public virtual string getCurrentContents()
	{
		return currentText;
	}
	public virtual void setVisiblity(bool isShowing)
	{
		isVisible = isShowing;
	}
	public virtual void update( int elapsedTime )
	{
		if(isMoving == false)
		{
			return;
		}
	}
	public virtual void setLock( bool isLocked )
	{
		this.isLocked = isLocked;
	}

	public virtual void onGainFocus()
	{
		// Clears only the placeholder; text the user has typed is kept.
		if ( currentText == startingText )
			currentText = string.Empty;
	}

	public virtual void onGUI()
	{
		if( isVisible == false )
		{
			return;
		}

		string focusedControlName = GUI.GetNameOfFocusedControl();
		if ( ( ( previousControlName != focusedControlName ) &&
			   ( focusedControlName == name ) ) )
		{// Just gained focus
			onGainFocus();
		}

		// GUI.skin is global, so this skin stays in force for controls drawn after this one in the
		// same pass.
		UI.GUI.skin = FacadeManager.Instance.getItem( skinPath ).Value.GUISkin;
		if ( isLocked == false )
		{
			// Naming the control just before drawing it lets GetNameOfFocusedControl report this
			// field by name on later passes.
			GUI.SetNextControlName( name );
			// Without a regex every edit is kept. With one, a changed value is kept when invalid
			// input is allowed or when it matches. So with doDenyInvalidInput false, the regex
			// only affects isTextFieldValid.
			string newEditFieldContents = GUI.TextField( containingBox, currentText, guiStyleName );
			// Run appropriate modifications discarding input that does not match 
			if ( ( regExp == null ) ||
				((currentText != newEditFieldContents) &&
				 (doDenyInvalidInput == false ||
				 (isContentValid( newEditFieldContents ) == true))) )
			{
				currentText = newEditFieldContents;
			}
		}
		else
		{
			GUI.Label( containingBox, currentText, guiStyleName );
		}
		// Updated on every visible pass, locked or not.
		previousControlName = focusedControlName;
	}
}
