/*
 * Plays the Black Phantom boss intro as a chain of moves, each started by the completion callback
 * of the one before. showScreen widens the splat holder, then slides both name graphics in from
 * opposite sides, then calls the base pause. When the base ends the screen, its hideScreen call
 * lands in moveOut. That reverses the chain: the names leave, the splat collapses, and navigate
 * finally shows the HUD and dispatches the resume event.
 */
using UnityEngine;
using System.Timers;

public class BossScreenBlackPhantom : BossScreen
{
	private ComponentGroup splatHolder;
	private ComponentGroup splatGraphic;
		
	private ComponentGroup nameOneGraphic;
	private ComponentGroup nameTwoGraphic;
	
	
	/// <summary>
	/// Only the width differs between CLOSED and OPEN (0 versus 750). Moving between them widens
	/// the holder that contains the 750-wide splat graphic.
	/// </summary>
	private Rect splatHolderRect_CLOSED = new Rect(0, 0, 0, 500);
	private Rect splatHolderRect_OPEN = new Rect(0, 0, 750, 500);
	private Rect splatRect = new Rect(0, 0, 750, 500);
	
	private Rect nameOneRect_ONSCREEN = new Rect(18, 328, 131, 45);
	private Rect nameTwoRect_ONSCREEN = new Rect(18, 373, 200, 45);
	
	/// <summary>
	/// Name one starts just past the left edge (x -133, width 131) and name two just past the right
	/// (x 753), so each slides in from its own side.
	/// </summary>
	private Rect nameOneRect_OFFSCREEN = new Rect(-133, 328, 131, 45);
	private Rect nameTwoRect_OFFSCREEN = new Rect(753, 373, 200, 45);
	
	/// <summary>
	/// The exit targets swap sides: name one leaves to the right (x 753) and name two to the left
	/// (x -203, width 200). The holder collapses back to width 0.
	/// </summary>
	private Rect splatHolder_MOVEOUT = new Rect(0, 0, 0, 500);
	private Rect nameOne_MOVEOUT = new Rect(753, 328, 131, 45);
	private Rect nameTwo_MOVEOUT = new Rect(-203, 373, 200, 45);
	
	
	public BossScreenBlackPhantom(EScreenType name)
		:base(name)
	{
	}
	
	private static string SCREEN_NAME = "bossScreenBlackPhantom";
	private static string SKIN_PATH = "prototypes.screens.heroManager.heroSkin";
	public override void init ()
	{
		screenName = SCREEN_NAME;
		
		splatHolder = (ComponentGroup) ScriptableObject.CreateInstance(typeof(ComponentGroup));
		splatHolder.init("splatHolder", this, splatHolderRect_CLOSED, string.Empty, SKIN_PATH, "blankStyle");
		addComponentGroup(splatHolder);
		
		splatGraphic = (ComponentGroup) ScriptableObject.CreateInstance(typeof(ComponentGroup));
		splatGraphic.init("splatGraphic", this, splatRect, string.Empty, SKIN_PATH, "bossNameSplat");
		// The splat graphic is added to splatHolder rather than to the screen, so it sits inside
		// the holder that gets resized.
		splatHolder.addComponentGroup(splatGraphic);
	
		nameOneGraphic = (ComponentGroup) ScriptableObject.CreateInstance(typeof(ComponentGroup));
		nameOneGraphic.init("nameOneGraphic", this, nameOneRect_OFFSCREEN, string.Empty, SKIN_PATH, "blackPhantomName1");
		addComponentGroup(nameOneGraphic);
		
		nameTwoGraphic = (ComponentGroup) ScriptableObject.CreateInstance(typeof(ComponentGroup));
		nameTwoGraphic.init("nameTwoGraphic", this, nameTwoRect_OFFSCREEN, string.Empty, SKIN_PATH, "blackPhantomName2");
		addComponentGroup(nameTwoGraphic);	
	}
	
	
	public override void hideScreen()
	{
		// This override replaces the immediate hide, so the base endScreen starts the exit
		// animation instead. The real hide happens at the end of the chain, through
		// base.hideScreen in navigate.
		moveOut();
	}
	
	public override void showScreen ()
	{
		base.showScreen ();
		moveIn ();
	}
	
	public override void moveIn()
	{
		if(Debug.isDebugBuild)
			Debug.Log("Boss Screen MOVE SPLAT IN");

		splatHolder.move(splatHolderRect_OPEN, SPLAT_MOVE_SPEED, new ComponentGroup.ReturnFunction(moveNamesIn));
	}
	
	public override void moveOut()
	{
		if(Debug.isDebugBuild)
			Debug.Log("Boss Screen MOVE NAMES OUT");

		nameOneGraphic.move(nameOne_MOVEOUT, NAME_ONE_SPEED_OUT);
		// Only name two's move carries a callback, so the splat exit is chained to name two alone.
		// Name one's move runs on its own.
		nameTwoGraphic.move(nameTwo_MOVEOUT, NAME_TWO_SPEED_OUT, new ComponentGroup.ReturnFunction(moveSplatOut));
	}

	public void moveNamesIn()
	{
		if(Debug.isDebugBuild)
			Debug.Log("Boss Screen MOVE NAMES IN");

		nameOneGraphic.move(nameOneRect_ONSCREEN, NAME_ONE_SPEED);
		// When name two arrives, the base pause freezes time and starts the timer that later ends
		// the screen.
		nameTwoGraphic.move(nameTwoRect_ONSCREEN, NAME_TWO_SPEED, new ComponentGroup.ReturnFunction(pause));
	}

	public void moveSplatOut()
	{
		if(Debug.isDebugBuild)
			Debug.Log("Boss Screen MOVE SPLAT OUT");

		splatHolder.move(splatHolder_MOVEOUT, SPLAT_MOVE_SPEED_OUT, new ComponentGroup.ReturnFunction(navigate));
	}

	private void navigate()
	{
		if(Debug.isDebugBuild)
			Debug.Log("Boss Screen complete");

		FacadeManager.screenFacade.showScreen(EScreenType.HUD_SCREEN);
		// The private navigate used as the last callback also dispatches the resume event, which
		// the base navigate does not do.
		FacadeManager.Instance.publicDispatchEvent("CommonGame.resumeAfterBossScreen");
		base.hideScreen ();
	}
}
