/*
 * Plays a boss intro on screen. A splat backdrop widens from zero width, then two name graphics
 * slide in from opposite edges. Hiding reverses this: the names slide out, the splat collapses,
 * then control returns to the HUD screen. Each phase is chained through the completion callback of
 * ComponentGroup.move, so a phase starts only after the previous group's move finishes. init must
 * run before showScreen or hideScreen, because it creates every group they move.
 */
using System;
using UnityEngine;

public class BossScreenToxicReapa : BossScreen
{

	//Layout Vars
	
	// Groups~~
	private ComponentGroup splatHolder;
	private ComponentGroup splatGraphic;
	private ComponentGroup nameOneGraphic;
	private ComponentGroup nameTwoGraphic;
	
	
	//Splat Group Locations ~~
	private Rect splatHolderRect_CLOSED = new Rect(0, 0, 0, 500);
	private Rect splatHolderRect_OPEN = new Rect(0, 0, 750, 500);
	
	//Splat Location ~~
	private Rect splatRect = new Rect(0, 0, 750, 500);
	
	// First Name Locations ~~
	private Rect nameOneRect_ONSCREEN = new Rect(18, 328, 121, 45);
	/// <summary>
	/// At x -124 the 121-wide graphic ends at -3, just left of the screen edge; name two starts at
	/// 753, just past the 750-wide splat.
	/// </summary>
	private Rect nameOneRect_OFFSCREEN = new Rect(-124, 328, 121, 45);
	
	// Second Name Locations ~~
	private Rect nameTwoRect_ONSCREEN = new Rect(18, 373, 130, 45);
	private Rect nameTwoRect_OFFSCREEN = new Rect(753, 373, 130, 45);
	
	// Splat Move Out Locations ~~
	private Rect splatHolder_MOVEOUT = new Rect(0, 0, 0, 500);
	
	//Name Move Out Locations ~~
	private Rect nameOne_MOVEOUT = new Rect(753, 328, 121, 45);
	private Rect nameTwo_MOVEOUT = new Rect(-133, 373, 130, 45);
	
	//Constructor
	public BossScreenToxicReapa( EScreenType name ) : base( name )
	{
	}
	
	//Screen constants
	private static String SCREEN_NAME = "bossScreenToxicReapa";
	private static String SKIN_PATH = "prototypes.screens.heroManager.heroSkin";

	
	//Initialize the gui components for this screen
	public override void init()
	{
		screenName = SCREEN_NAME;		
		
		splatHolder = ScriptableObject.CreateInstance(typeof(ComponentGroup)) as ComponentGroup;
		splatHolder.init("splatHolder", this, splatHolderRect_CLOSED, string.Empty, SKIN_PATH, "blankStyle");
		addComponentGroup(splatHolder);
		
		
		splatGraphic = ScriptableObject.CreateInstance(typeof(ComponentGroup)) as ComponentGroup;
		splatGraphic.init("splatGraphic", this, splatRect, string.Empty, SKIN_PATH, "bossNameSplat");
		splatHolder.addComponentGroup(splatGraphic);
		
		nameOneGraphic = ScriptableObject.CreateInstance(typeof(ComponentGroup)) as ComponentGroup;
		nameOneGraphic.init("nameOneGraphic", this, nameOneRect_OFFSCREEN, string.Empty, SKIN_PATH, "toxicReapaName1");
		addComponentGroup(nameOneGraphic);
		
		nameTwoGraphic = ScriptableObject.CreateInstance(typeof(ComponentGroup)) as ComponentGroup;
		nameTwoGraphic.init("nameTwoGraphic", this, nameTwoRect_OFFSCREEN, string.Empty, SKIN_PATH, "toxicReapaName2");
		addComponentGroup(nameTwoGraphic);
	
	}
	
	//hide
	override public void hideScreen()
	{
		// base.hideScreen is not called here; the screen is hidden only at the end of the chain,
		// in navigate.
		moveOut();
	}
	
	// Show Screen
	override public void showScreen()
	{
		base.showScreen();

		moveIn();
	
	}

	override public void moveIn()
	{
		// When the splat finishes opening, moveNamesIn is called.
		splatHolder.move(splatHolderRect_OPEN, 10, new ComponentGroup.ReturnFunction(moveNamesIn));
	}
	
	override public void moveOut()
	{
		nameOneGraphic.move(nameOne_MOVEOUT, 30);
		// Both names get the same value, 30, but only name two carries the callback, so the splat
		// collapses once name two's move completes.
		nameTwoGraphic.move(nameTwo_MOVEOUT, 30, new ComponentGroup.ReturnFunction(moveSplatOut));
	}
	
	public void moveNamesIn()
	{
		nameOneGraphic.move(nameOneRect_ONSCREEN, 15);
		// Only name two's move triggers pause, so pause fires when name two finishes.
		nameTwoGraphic.move(nameTwoRect_ONSCREEN, 15,  new ComponentGroup.ReturnFunction(pause));
	}
	
	public void moveSplatOut()
	{
		splatHolder.move(splatHolder_MOVEOUT, 20, new ComponentGroup.ReturnFunction(navigate));
	}

	
	
	///////////////////////////////////////////////////////////////////////////

	private void navigate()
	{
		
		if (Debug.isDebugBuild)
		{
			Debug.Log( "Boss Screen complete" );
		}
		
		// The HUD is shown and the resume event is sent before this screen's base hide runs.
		FacadeManager.screenFacade.showScreen(EScreenType.HUD_SCREEN);
		FacadeManager.Instance.publicDispatchEvent("CommonGame.resumeAfterBossScreen");
		
		base.hideScreen();
	}


	
}
