/*
 * Plays a full-screen door transition. Showing it plays a close sound, and the callback on the
 * main loop animation dispatches a midway event once per show so the next area can be switched in.
 * Hiding hides the animated group and plays the door-open sound on the following update. The OUTRO
 * animation's callback marks the screen invisible.
 */
using UnityEngine;

public class TransitionScreen : ScreenSuperclass
{
	#region PRIVATE PROPERTIES
	private static string SCREEN_NAME = "transitionScreen";
	private static string SKIN_PATH = "prototypes.screens.heroManager.heroSkin";
	
	/// <summary>
	/// Reset on each showScreen, so onIntroComplete dispatches the midway event at most once per
	/// show.
	/// </summary>
	private bool hasDoneIntro = false;
	/// <summary>
	/// Set by hideScreen and consumed by the next update call, which plays the door-open sound
	/// once.
	/// </summary>
	private bool doPlayAudioOnNextFrame = false;
	
	private AnimatedComponentGroup transitionGrp;
	#endregion
	
	//#######################################################################	
	#region PUBLIC METHODS
	
	public TransitionScreen(EScreenType name) : base(name){}
		
	public override void init()
	{
		skinPath = SKIN_PATH;
		screenName = SCREEN_NAME;
		
		transitionGrp = (AnimatedComponentGroup)ScriptableObject.CreateInstance(typeof(AnimatedComponentGroup));
		transitionGrp.init("transitionGrp", this, new Rect(0, 0, 750, 500), string.Empty, SKIN_PATH, "blankStyle", 30);
		transitionGrp.addAnimation(EAnimationState.INTRO, 
									new Rect(0,0,3750,1500),
									"transition_INTRO",
									15);
		// The callback sits on MAIN_LOOP rather than INTRO; hasDoneIntro makes any later call
		// after the first return early.
		transitionGrp.addAnimation(EAnimationState.MAIN_LOOP, 
									new Rect(0,0,3750,1500),
									"transition_MAINLOOP",
									15,
									new AnimatedComponentGroup.ReturnFunction(onIntroComplete));
		transitionGrp.addAnimation(EAnimationState.OUTRO, 
									new Rect(0,0,2250,2500),
									"transition_OUTRO",
									15,
									new AnimatedComponentGroup.ReturnFunction(onHide));
		addAnimatedComponentGroup(transitionGrp);
	}
	
	//Override the show to play
	//the door close sound.
	public override void showScreen()
	{
		hasDoneIntro = false;
		base.showScreen();
		FacadeManager.audioFacade.PlaySFX("GUI_door_close");
	}
	
	//Override the hide to play
	//the door open sound.
	public override void hideScreen()
	{
		// Ignores hides while already invisible, so the door-open sound is not queued again.
		if (isVisible == false)
		{
			return;
		}
			
		if (Debug.isDebugBuild == true)
		{
			Debug.Log("Transition Screen has received the hide screen event.");
		}
			
		transitionGrp.setVisiblity(false);
		doPlayAudioOnNextFrame = true;
	}
	
	public override void update(int elapsedTime)
	{
		base.update(elapsedTime);
		
		// The flag is cleared as soon as the sound plays, so each hide produces one sound.
		if(doPlayAudioOnNextFrame == true)
		{
			FacadeManager.audioFacade.PlaySFX("GUI_door_open");
			doPlayAudioOnNextFrame = false;
		}
	}
	
	private void onHide()
	{
		// Runs when the OUTRO animation ends, marking the screen invisible only at that point.
		isVisible = false;
	}
	
	private void onIntroComplete()
	{
		if(hasDoneIntro == true)
		{
			return;
		}
		
		hasDoneIntro = true;
		
		if(Debug.isDebugBuild == true)
		{
			Debug.Log("Transition Screen has finished intro. Firing on intro complete event.");
		}
		
		//Fire on in transition complete event
		//(switch the state to the next area)
		FacadeManager.Instance.dispatchEvent("Global.sceneTransitionMidway");
	}
	
	#endregion
}
