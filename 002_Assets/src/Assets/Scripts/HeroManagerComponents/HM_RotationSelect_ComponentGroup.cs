/*
 * Shows rotate, flip and rotate-back buttons for the focused hero item and turns presses into a
 * new rotation for the hero manager screen. updateButtonList works out, from the current rotation
 * index, which neighbouring indices the screen allows. It stores the target rotations and locks
 * buttons with no valid target. onButtonPress writes the chosen rotation as an "x,y,z" string and
 * asks the screen to change the item, while refresh and the flip handler set locks and emphasis
 * for the tutorial flow.
 */
using UnityEngine;

public class HM_RotationSelect_ComponentGroup : AnimatedComponentGroup
{
	
	private HeroManagerScreen				hmScreen;
	/// <summary>
	/// Target rotation for the flip button, falling back to the current rotation when no flip is
	/// allowed.
	/// </summary>
	private Vector3 						nextFlip;
	private Vector3 						nextRotate;
	
	private ButtonSuperclass				flipBtn;
	private ButtonSuperclass				rotateBtn;

	private ButtonSuperclass				rotateBackBtn;

	private PlayerDataFacade 				pdf;
	
	public override void init(string name, ScreenSuperclass parentScreen, Rect box, string labelText, string skinPath, string guiStyleName, int fPS)
	{
		
		base.init(name, parentScreen, box, labelText, skinPath, guiStyleName, fPS);
		
		hmScreen				= (HeroManagerScreen)parentScreen;
		
		TextFieldSuperclass tfSuper 		= (TextFieldSuperclass)ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
		tfSuper.init("rotationSelectTitleLbl", name, parentScreen.screenName, new Rect(10,10,200,20), string.Empty, skinPath, "whiteLbl14");
		this.addTextfield(tfSuper);
		
		rotateBtn = (ButtonSuperclass)ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
		rotateBtn.init("rotateBtn", "rotateOptionsGrp", parentScreen.screenName, new Rect(22, 41, 88, 86), " ", skinPath, "rotateBtn", onButtonPress);
		this.addButton(rotateBtn);
		
		flipBtn = (ButtonSuperclass)ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
		flipBtn.init("flipBtn", "rotateOptionsGrp", parentScreen.screenName, new Rect(121, 41, 88, 86), " ", skinPath, "flipBtn", onButtonPress);
		this.addButton(flipBtn);
		
		rotateBackBtn = (ButtonSuperclass)ScriptableObject.CreateInstance(typeof(ButtonSuperclass));
		rotateBackBtn.init("rotateBackBtn", "rotateOptionsGrp", parentScreen.screenName, new Rect(36, 143, 148, 30), string.Empty, skinPath, "button", onButtonPress);
		this.addButton(rotateBackBtn);
		
		pdf = (PlayerDataFacade)FacadeManager.dataFacade.getItem("persistantDataFacade.playerDataFacade");

	}
	
	/// <summary>
	/// In the tutorial only flip is unlocked and emphasised; otherwise all three unlock and
	/// emphasis is cleared. updateButtonList sets isLocked on flip and rotate directly, so calling
	/// it afterwards can override these locks.
	/// </summary>
	public void refresh() {
			if (pdf.IsPlayerDoingTutorial)
			{
				rotateBtn.setLock(true);
				flipBtn.setLock(false);
				rotateBackBtn.setLock(true); // Changed to be greyed out as per Sprint 19523 mockups
				
				flipBtn.addEmphasis();
				rotateBackBtn.removeEmphasis(); // Sprint 19523
			}
			else
			{
				rotateBtn.setLock(false);
				flipBtn.setLock(false);
				rotateBackBtn.setLock(false);
				
				flipBtn.removeEmphasis();
				rotateBackBtn.removeEmphasis(); // Sprint 19523
			}
	}
	
	public void updateButtonList() 
	{
		
		bool flippable		= false;
		bool rotatable		= false;
		
		// Indices pair up as (0,1), (2,3) and (4,5): flipping moves to the partner, +1 from an
		// even index and -1 from an odd one.
		int flipDir			= ((hmScreen.rotationIdxFocus % 2) == 0) ? 1 : -1;
		
		if (hmScreen.heroItemFocus == null) {
			return;
		}
		
		// Calculate button locks
		
		// Flip
		int nextFlipIdx		= hmScreen.rotationIdxFocus + flipDir;
		
		foreach (int idx in hmScreen.currentValidRotationIdxs)
		{
			if (idx == nextFlipIdx)
			{
				flippable			= true;
				nextFlip			= HeroManagerScreen.ALL_ROTATIONS[nextFlipIdx];
			}
		}
			
		
		flipBtn.isLocked		= !flippable;
		if (!flippable)
		{
			nextFlip			= HeroManagerScreen.ALL_ROTATIONS[hmScreen.rotationIdxFocus];
		}
		
		
		// Rotate
		int rotBackIdx			= (hmScreen.rotationIdxFocus > 3) ? hmScreen.rotationIdxFocus - 4 : hmScreen.rotationIdxFocus + 2;
		int rotIdx				= (hmScreen.rotationIdxFocus < 2) ? hmScreen.rotationIdxFocus + 4 : hmScreen.rotationIdxFocus - 2;
		
		int[] possRotIdxs		= new int []{rotIdx + flipDir, rotIdx, rotBackIdx + flipDir, rotBackIdx};
		
		// Every candidate is checked with no break, so the last allowed one in array order wins;
		// if both 0 and 4 are valid, nextRotate takes index 4.
		foreach (int possRotIdx in possRotIdxs)
		{
			foreach (int currentIdx in hmScreen.currentValidRotationIdxs)
			{
				if (possRotIdx == currentIdx)
				{
					rotatable		= true;
					nextRotate		= HeroManagerScreen.ALL_ROTATIONS[possRotIdx];
				}
			}
		}
		
		
		
		
		rotateBtn.isLocked		= !rotatable;
		if (!rotatable)
		{
			nextRotate		= HeroManagerScreen.ALL_ROTATIONS[hmScreen.rotationIdxFocus];
		}
	}
	
	
	protected override void onButtonPress(ButtonSuperclass btnPressed)
	{
		
		// Presses on locked or moving buttons are ignored, as is any press while the screen has no
		// node focus.
		if (btnPressed.isLocked || btnPressed.isMoving || hmScreen.nodeFocus == null) 
		{
			return;	
		}
		
		
		switch (btnPressed.name)
		{
			case "rotateBtn":
				hmScreen.rotationFocus			= nextRotate.x + "," + nextRotate.y + "," + nextRotate.z;

				hmScreen.specialAction("changeHeroItem");
				break;
			
			case "flipBtn":
				hmScreen.rotationFocus			= nextFlip.x + "," + nextFlip.y + "," + nextFlip.z;
				hmScreen.specialAction("changeHeroItem");
				// During the tutorial a flip locks rotate and flip and moves the emphasis onto the
				// unlocked rotate-back button.
				if (pdf.IsPlayerDoingTutorial)
				{
					//Disable Rotate buttons and Enable Back button
					rotateBtn.setLock(true);
					flipBtn.setLock(true);
					
					flipBtn.removeEmphasis();
					
					rotateBackBtn.setLock(false);
					rotateBackBtn.addEmphasis();
				}

				break;
				
			// Rotate-back and any other button are forwarded to the parent screen; during the
			// tutorial the complete-help event is also dispatched.
			default:
				parentScreen.onButtonPress(btnPressed);

				if(pdf.IsPlayerDoingTutorial) 
				{
					FacadeManager.Instance.publicDispatchEvent("HeroFactory.showCompleteHMHelp");
				}
				break;
		}
	}
	
	
}
