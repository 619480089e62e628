/*
 * Shows the three research slots of the R&D screen as stacked boxes. Each box holds a background,
 * a progress wheel, a slot number, a percentage label and a time label. init builds all the
 * widgets at fixed offsets. update runs each frame and polls the R&D facade for slots 0 to 2. For
 * each slot it shows and fills the widgets while the slot is researching, or hides them and shows
 * the screen's noResearch text otherwise. Hovering a researching slot sets the screen's
 * itemOverId, and releasing the left button over it opens the popup through onMouseClick.
 */
using UnityEngine;

public class RD_UpgradeProgress_ComponentGroup : AnimatedComponentGroup
{
	private ResearchAndDevelopmentScreen rdScreen;
	private ResearchAndDevelopmentFacade rdFacade;

	private ComponentGroup inProgressBGGrp1;
	private AnimatedComponentGroup inProgressWheelGrp1;
	/// <summary>
	/// Holds last frame's state for slot 0. When it goes from true to false, update sends
	/// upgradeComplete once.
	/// </summary>
	private bool isSlot1Researching;
	/// <summary>
	/// This is progressBox1 shifted by this group's containingBox. It is rebuilt each researching
	/// frame for the mouse hit test in screen coordinates.
	/// </summary>
	private Rect trueScreenPosGroup1;
	private TextFieldSuperclass slot1TimeLbl;
	private TextFieldSuperclass slotNumber1Lbl;
	private TextFieldSuperclass slot1PercentageLbl;
	/// <summary>
	/// The three slot boxes share the size 192x94 and step 118 px down: y is 38, 156 and 274.
	/// </summary>
	private Rect progressBox1 = new Rect(20f, 38f, 192f, 94f);

	private ComponentGroup inProgressBGGrp2;
	private AnimatedComponentGroup inProgressWheelGrp2;
	private bool isSlot2Researching;
	private Rect trueScreenPosGroup2;
	private TextFieldSuperclass slot2TimeLbl;
	private TextFieldSuperclass slotNumber2Lbl;
	private TextFieldSuperclass slot2PercentageLbl;
	private Rect progressBox2 = new Rect(20f, 156f, 192f, 94f);

	private ComponentGroup inProgressBGGrp3;
	private AnimatedComponentGroup inProgressWheelGrp3;
	private bool isSlot3Researching;
	private Rect trueScreenPosGroup3;
	private TextFieldSuperclass slotNumber3Lbl, slot3PercentageLbl;
	private TextFieldSuperclass slot3TimeLbl;
	private Rect progressBox3 = new Rect(20f, 274f, 192f, 94f);

				
	public override void init (string name, ScreenSuperclass parentScreen, Rect box, string labelText, string skinPath, string guiStyleName, int fPS)
	{
		base.init (name, parentScreen, box, labelText, skinPath, guiStyleName, fPS);
		// This cast requires the parent to be a ResearchAndDevelopmentScreen, since update reads
		// its isLockedForPopUp, noResearch and itemOverId. Any other non-null parent throws
		// InvalidCastException here.
		rdScreen = (ResearchAndDevelopmentScreen)parentScreen;
		rdFacade = (ResearchAndDevelopmentFacade) FacadeManager.Instance.getItem("facades.dataFacade.researchAndDevelopmentFacade");
		
		TextFieldSuperclass currentResearchTitleLbl = (TextFieldSuperclass)ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
		currentResearchTitleLbl.init("currentResearchTitleLbl", name, parentScreen.screenName, new Rect(20f, 13f, 200f, 20f), string.Empty, skinPath, "whiteLbl14");
		addTextfield (currentResearchTitleLbl);
		// in progress widgets
		
		inProgressBGGrp1 = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
		// The background group and the wheel group are both given progressBox1, so they occupy the
		// same 192x94 area.
		inProgressBGGrp1.init("inProgressBGGrp1", parentScreen, progressBox1, string.Empty, skinPath, "rndInProgBG");
		addComponentGroup(inProgressBGGrp1);
		
		inProgressWheelGrp1 = (AnimatedComponentGroup)ScriptableObject.CreateInstance(typeof(AnimatedComponentGroup));
		inProgressWheelGrp1.init("inProgressWheelGrp1", parentScreen, progressBox1, string.Empty, skinPath, "blankStyle",12);
		inProgressWheelGrp1.addAnimation(AnimatedComponentGroup.EAnimationState.MAIN_LOOP,new Rect(0,0,1920,940),"rndProgressWheelSS",100);
		addAnimatedComponentGroup(inProgressWheelGrp1);
		
		slotNumber1Lbl = (TextFieldSuperclass)ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
		// The label rects follow the same 118 px step as the boxes. Slot one's labels sit at y 40,
		// 78 and 133, and slot two's at 158, 196 and 251.
		slotNumber1Lbl.init("slotNumber1Lbl", "inProgressBGGrp1", rdScreen.screenName, new Rect(12f, 40f, 30f, 30f), "1", skinPath, "whiteCenterAlignLbl14");
		addTextfield(slotNumber1Lbl);
		
		slot1PercentageLbl = (TextFieldSuperclass)ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
		// This initial text is overwritten by update: the percentage while the slot researches,
		// and the time label on every frame.
		slot1PercentageLbl.init("slot1PercentageLbl","inProgressBGGrp1", rdScreen.screenName, new Rect(16f, 78f, 192f, 30f),"xxx%",skinPath, "whiteCenterAlignLbl14");
		addTextfield(slot1PercentageLbl);
		
		slot1TimeLbl = (TextFieldSuperclass)ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
		slot1TimeLbl.init("slot1TimeLbl","inProgressBGGrp1", rdScreen.screenName, new Rect(16f, 133f, 192f, 30f),"xxxh",skinPath, "whiteCenterAlignLbl14");
		addTextfield(slot1TimeLbl);
		
		inProgressBGGrp2 = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
		inProgressBGGrp2.init("inProgressBGGrp2", parentScreen, progressBox2, string.Empty, skinPath, "rndInProgBG");
		addComponentGroup(inProgressBGGrp2);
		
		inProgressWheelGrp2 = (AnimatedComponentGroup)ScriptableObject.CreateInstance(typeof(AnimatedComponentGroup));
		inProgressWheelGrp2.init("inProgressWheelGrp2", parentScreen, progressBox2, string.Empty, skinPath, "blankStyle",24);
		inProgressWheelGrp2.addAnimation(AnimatedComponentGroup.EAnimationState.MAIN_LOOP,new Rect(0,0,1920,940),"rndProgressWheelSS",100);
		addAnimatedComponentGroup(inProgressWheelGrp2);

		slotNumber2Lbl = (TextFieldSuperclass)ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
		slotNumber2Lbl.init("slotNumber2Lbl", "inProgressBGGrp2", rdScreen.screenName, new Rect(12f, 158f, 30f, 30f), "2", skinPath, "whiteCenterAlignLbl14");
		addTextfield(slotNumber2Lbl);

		slot2PercentageLbl = (TextFieldSuperclass)ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
		slot2PercentageLbl.init("slot2PercentageLbl","inProgressBGGrp2", rdScreen.screenName, new Rect(16f, 196f, 192f, 30f),"xxx%",skinPath, "whiteCenterAlignLbl14");
		addTextfield(slot2PercentageLbl);
		
		slot2TimeLbl = (TextFieldSuperclass)ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
		slot2TimeLbl.init("slot2TimeLbl", "inProgressBGGrp2", rdScreen.screenName, new Rect(16f, 251f, 192f, 30f), "xxxh", skinPath, "whiteCenterAlignLbl14");
		addTextfield(slot2TimeLbl);
		
		inProgressBGGrp3 = (ComponentGroup)ScriptableObject.CreateInstance(typeof(ComponentGroup));
		inProgressBGGrp3.init("inProgressBGGrp3", parentScreen, progressBox3, string.Empty, skinPath, "rndInProgBG");
		addComponentGroup(inProgressBGGrp3);
		
		inProgressWheelGrp3 = (AnimatedComponentGroup)ScriptableObject.CreateInstance(typeof(AnimatedComponentGroup));
		inProgressWheelGrp3.init("inProgressWheelGrp3", parentScreen, progressBox3, string.Empty, skinPath,"blankStyle",48);
		inProgressWheelGrp3.addAnimation(AnimatedComponentGroup.EAnimationState.MAIN_LOOP, new Rect(0, 0,1920, 940), "rndProgressWheelSS", 100);
		addAnimatedComponentGroup(inProgressWheelGrp3);

		slotNumber3Lbl = (TextFieldSuperclass)ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
		slotNumber3Lbl.init("slotNumber3Lbl", "inProgressBGGrp3", rdScreen.screenName, new Rect(12f, 276f, 30f, 30f), "3", skinPath, "whiteCenterAlignLbl14");
		addTextfield(slotNumber3Lbl);

		slot3PercentageLbl = (TextFieldSuperclass)ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
		slot3PercentageLbl.init("slot3PercentageLbl", "inProgressBGGrp3", rdScreen.screenName, new Rect(16f, 314f, 192f, 30f), "xxx%", skinPath, "whiteCenterAlignLbl14");
		addTextfield(slot3PercentageLbl);
		
		slot3TimeLbl = (TextFieldSuperclass)ScriptableObject.CreateInstance(typeof(TextFieldSuperclass));
		slot3TimeLbl.init("slot3TimeLbl", "inProgressBGGrp3", rdScreen.screenName, new Rect(16f, 369f, 192f, 30f), "xxxh", skinPath, "whiteCenterAlignLbl14");
		addTextfield(slot3TimeLbl);
	}
				
	public override void update()
	{
		base.update();
				
		// Input.mousePosition counts y from the bottom of the screen. Subtracting it from
		// Screen.height gives the top-down y that GUI rects use in Contains.
		Vector2 mousePos = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
		// Facade slot index 0 drives the widgets numbered 1. Indices 1 and 2 drive the widgets
		// numbered 2 and 3.
		if(rdFacade.slotIsResearching(0))
		{
			isSlot1Researching = true;
			inProgressBGGrp1.setVisiblity(true);
			inProgressWheelGrp1.setVisiblity(true);
						
			// The wheel frame and the label both show 100 minus the rounded-up facade value times
			// 100. For example, 0.375 gives ceil(37.5) = 38, so frame 62 and the text "62%".
			inProgressWheelGrp1.goToAndStop(
				AnimatedComponentGroup.EAnimationState.MAIN_LOOP,
				100 - Mathf.CeilToInt(rdFacade.getSlotResearchPercentage(0)*100)
						);

			slot1PercentageLbl.setVisiblity(true);
			slot1PercentageLbl.labelText = (100 - Mathf.CeilToInt(rdFacade.getSlotResearchPercentage(0)*100)) + "%";

			// The remaining seconds from the R&D facade are formatted by the shared data facade.
			slot1TimeLbl.labelText = FacadeManager.dataFacade.getTimeText(rdFacade.getSlotResearchSecondsRemaining(0), true);

			// Slot one's hit box is built from progressBox1. Slots two and three use their wheel's
			// containingBox instead, and each wheel was initialised with the matching progressBox.
			trueScreenPosGroup1 = new Rect(containingBox.x+progressBox1.x, containingBox.y+progressBox1.y,progressBox1.width,progressBox1.height);
						
			// Hover is ignored while the screen is locked for a popup. itemOverId is only written
			// here while the mouse is inside the box; this method never clears it.
			if(rdScreen.isLockedForPopUp==false && trueScreenPosGroup1.Contains(mousePos))
			{
				rdScreen.itemOverId = rdFacade.getSlotHeroItem(0).component.getId();
				// GetMouseButtonUp is true only in the frame the left button is released, so one
				// click opens one popup.
				if(Input.GetMouseButtonUp(0))
				{
					onMouseClick(0);
				}
			}
		}
		else
		{
			// On the first frame the flag is still false, so a slot that is already idle sends no
			// upgradeComplete. Only a slot seen researching and then stopping sends it.
			if(isSlot1Researching)
			{
				rdScreen.specialAction("upgradeComplete");				
				isSlot1Researching = false;
			}
			inProgressBGGrp1.setVisiblity(false);
			inProgressWheelGrp1.setVisiblity(false);
			slot1PercentageLbl.setVisiblity(false);
			// The percentage label and wheel are hidden, but the time label stays visible and
			// shows the screen's noResearch text.
			slot1TimeLbl.labelText = rdScreen.noResearch;
		}
		
		if (rdFacade.slotIsResearching(1))
		{
			isSlot2Researching = true;
			inProgressBGGrp2.setVisiblity(true);
			inProgressWheelGrp2.setVisiblity(true);

			inProgressWheelGrp2.goToAndStop(
				AnimatedComponentGroup.EAnimationState.MAIN_LOOP,
				100 - Mathf.CeilToInt(rdFacade.getSlotResearchPercentage(1)*100)
					);

			slot2PercentageLbl.setVisiblity(true);
			slot2PercentageLbl.labelText = (100 - Mathf.CeilToInt(rdFacade.getSlotResearchPercentage(1)*100)) + "%";

			slot2TimeLbl.labelText = FacadeManager.dataFacade.getTimeText(rdFacade.getSlotResearchSecondsRemaining(1), true);

			// Same hit test as slot one, but the rect comes from the wheel group's box rather than
			// from progressBox2.
			trueScreenPosGroup2 = new Rect(containingBox.x+inProgressWheelGrp2.containingBox.x, containingBox.y+inProgressWheelGrp2.containingBox.y, inProgressWheelGrp2.containingBox.width, inProgressWheelGrp2.containingBox.height);
						
			if(rdScreen.isLockedForPopUp==false && trueScreenPosGroup2.Contains(mousePos))
			{
				rdScreen.itemOverId = rdFacade.getSlotHeroItem(1).component.getId();
				if(Input.GetMouseButtonUp(0))
				{
					onMouseClick(1);
				}
			}
		}
		else
		{
			if(isSlot2Researching)
			{
				rdScreen.specialAction("upgradeComplete");				
				isSlot2Researching = false;
			}
			inProgressBGGrp2.setVisiblity(false);
			inProgressWheelGrp2.setVisiblity(false);
			slot2PercentageLbl.setVisiblity(false);
			slot2TimeLbl.labelText = rdScreen.noResearch;
		}
		
		if(rdFacade.slotIsResearching(2))
		{
			isSlot3Researching = true;
			inProgressBGGrp3.setVisiblity(true);
			inProgressWheelGrp3.setVisiblity(true);

			inProgressWheelGrp3.goToAndStop(
				AnimatedComponentGroup.EAnimationState.MAIN_LOOP,
				100 - Mathf.CeilToInt(rdFacade.getSlotResearchPercentage(2)*100)
					);

			slot3PercentageLbl.setVisiblity(true);
			slot3PercentageLbl.labelText = (100 - Mathf.CeilToInt(rdFacade.getSlotResearchPercentage(2)*100)) + "%";

			slot3TimeLbl.labelText = FacadeManager.dataFacade.getTimeText(rdFacade.getSlotResearchSecondsRemaining(2), true);

			trueScreenPosGroup3 = new Rect(containingBox.x+inProgressWheelGrp3.containingBox.x, containingBox.y+inProgressWheelGrp3.containingBox.y, inProgressWheelGrp3.containingBox.width, inProgressWheelGrp3.containingBox.height);
						
			if(rdScreen.isLockedForPopUp==false && trueScreenPosGroup3.Contains(mousePos))
			{
				rdScreen.itemOverId = rdFacade.getSlotHeroItem(2).component.getId();
				if(Input.GetMouseButtonUp(0))
				{
					onMouseClick(2);
				}
			}
		}
		else
		{
			if(isSlot3Researching)
			{
				rdScreen.specialAction("upgradeComplete");				
				isSlot3Researching = false;
			}
			inProgressBGGrp3.setVisiblity(false);
			inProgressWheelGrp3.setVisiblity(false);
			slot3PercentageLbl.setVisiblity(false);
			slot3TimeLbl.labelText = rdScreen.noResearch;
		}
	}
	
	/// <summary>
	/// Writes the clicked facade slot index and that slot's hero item id into the showPopUp event
	/// item, then dispatches it. It then passes the lock event straight to the R&amp;D screen.
	/// </summary>
	private void onMouseClick(int slot)
	{
		TreeItem showPopUpData = FacadeManager.Instance.getItem("events.RD.showPopUp");
		
		showPopUpData.getItem("slot").Value.Int = slot;
		showPopUpData.getItem("heroItemId").Value.String = rdFacade.getSlotHeroItem(slot).component.getId();
		FacadeManager.Instance.publicDispatchEvent(showPopUpData);
		
		rdScreen.receiveEvent(FacadeManager.Instance.getItem("events.RD.lock"));
	}
}
