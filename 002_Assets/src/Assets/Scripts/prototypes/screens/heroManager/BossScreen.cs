/*
 * Shows a boss screen that can freeze game time and later close itself. pause sets Time.timeScale
 * to 0 and starts a one-shot wall-clock timer. The timer callback or a button press only raises
 * the end flag. The next update call then hides the screen, restores the time scale and stops the
 * timer. navigate instead shows the HUD screen and dispatches a resume event.
 */
using UnityEngine;
using System.Timers;

public class BossScreen : ScreenSuperclass
{
	protected const float SPLAT_MOVE_SPEED = 10.0f;
	protected const float NAME_ONE_SPEED = 15.0f;
	protected const float NAME_TWO_SPEED = 15.0f;
	protected const float SPLAT_MOVE_SPEED_OUT = 20.0f;
	protected const float NAME_ONE_SPEED_OUT = 30.0f;
	protected const float NAME_TWO_SPEED_OUT = 30.0f;
	/// <summary>
	/// Milliseconds, as System.Timers.Timer expects, so 2000 gives two seconds of real time that
	/// timeScale 0 cannot stop.
	/// </summary>
	private const int BOSS_SCREEN_PAUSE_DURATION = 2000;

	private System.Timers.Timer timer;

	private bool end;

	public BossScreen(EScreenType name)
		:base(name)
	{
		end = false;
	}

	public override void showScreen ()
	{
		if(Debug.isDebugBuild)
			Debug.Log("Boss Screen SHOW");

		base.showScreen ();
		// Cleared so that a flag left over from an earlier showing does not close the screen on
		// its first update.
		end = false;
	}

	public override void onButtonPress (ButtonSuperclass btnPressed)
	{
		if(Debug.isDebugBuild)
			Debug.Log("Boss Screen BUTTON PRESS");

		end = true;
	}

	private void endScreen ()
	{
		if(Debug.isDebugBuild)
			Debug.Log("Boss Screen END");

		hideScreen ();
		Time.timeScale = 1.0f;
		end = false;
		if(timer != null)
			timer.Enabled = false;
	}

	public override void update (int elapsedTime)
	{
		base.update (elapsedTime);

		if(end){
			endScreen ();
		}
	}

	protected void pause ()
	{
		if(Debug.isDebugBuild)
			Debug.Log("Boss Screen PAUSE");

		Time.timeScale = 0;

		timer = new System.Timers.Timer(BOSS_SCREEN_PAUSE_DURATION);
		timer.Elapsed += new ElapsedEventHandler(OnPauseEnd);
		// One-shot, so Elapsed fires once rather than every two seconds.
		timer.AutoReset = false;
		timer.Enabled = true;
	}

	/// <summary>
	/// Elapsed runs on a thread-pool thread, so it only sets the flag and leaves the Unity calls to
	/// update.
	/// </summary>
	private void OnPauseEnd(object source, ElapsedEventArgs e){
		
		end = true;
	}

	protected void navigate ()
	{
		if(Debug.isDebugBuild)
			Debug.Log("Boss Screen NAVIGATE");

		FacadeManager.screenFacade.showScreen(EScreenType.HUD_SCREEN);
		FacadeManager.Instance.publicDispatchEvent("CommonGame.resumeAfterBossScreen");
		base.hideScreen ();
	}
}
