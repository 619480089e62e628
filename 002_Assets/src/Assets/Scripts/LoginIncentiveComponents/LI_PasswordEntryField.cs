using UnityEngine;
/*
 * Only difference is that this version of GUI.TextField masks the input characters
 */

public class LI_PasswordEntryField : InputTextFieldSuperclass {


	
	public override void onGUI()
	{
		if (!isVisible)
		{
			return;
		}
		
		// onGainFocus fires only on the frame focus moves onto this field, compared with last
		// frame's focused control.
		string controlNameHighlighted				= GUI.GetNameOfFocusedControl();
		
		// Did our highlighted control change?
		if (
			previousControlName					!= 	controlNameHighlighted 		&& 
			controlNameHighlighted						==	name)
		{
			
			// We're being highlighted!
			onGainFocus();
	
		}
		
		GUI.skin							= FacadeManager.Instance.getItem(skinPath).Value.GUISkin;
		GUI.SetNextControlName(name);
		// Characters are shown as '*' and input is capped at 25 characters.
		string tempText						= GUI.PasswordField(containingBox, currentText, '*', 25, (GUIStyle)guiStyleName);
		
		
		// If we are a true regex then we deny updates that don't match the regex. If we have no regex, then we don't deny updates.
		if (regExp == null || (currentText != tempText && (!doDenyInvalidInput || isContentValid(tempText))))
		{
			currentText					= tempText;
		} 
		
		previousControlName					= controlNameHighlighted;

	}
}
