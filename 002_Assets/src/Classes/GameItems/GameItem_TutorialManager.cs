using UnityEngine;

/// <summary>
/// This gameitem is an interface between level prefab objects(especailly the player start)
/// and the tutorial system or the cutscene.
/// it takes a collection of parameters that will affect 
/// when and where an event is fired.
/// </summary>
public class GameItem_TutorialManager : GameItem 
{
	/// <summary>
	/// Activation method for the TutorialManager
	/// </summary>
	public enum ActivationMethod
	{
		ON_AWAKE,
		ON_COLLISION
	}
	
	private PlayerDataFacade pdf;
	
	/// <summary>
	/// Should the tutorial manager wait one frame for all other enabling to occur
	/// </summary>
	public bool doWaitFrame = false;
	
	/// <summary>
	/// The name of the cutscene that must have been played.
	/// </summary>
	public string cutsceneHasPlayedCondition;
	
	/// <summary>
	/// The name of the cutscene that must not have played
	/// </summary>
	public string cutsceneNotPlayedCondition;
	
	/// <summary>
	/// The cutscene to play.
	/// </summary>
	public string cutsceneToPlay;
	
	/// <summary>
	/// The event to fire.
	/// </summary>
	public string eventToFire;

	///handshake for doWait
	private bool isDone = false;
	private bool isWaiting = false;
	
	/// <summary>
	/// The activation type for the manager.
	/// </summary>
	public ActivationMethod activation = ActivationMethod.ON_AWAKE;
	
	private CutSceneFacade cSF;
	private CutScene conditionalCutScene;
	private CutScene conditionalNotCutScene;
	
	/// <summary>
	/// Requireses tutorial true.
	/// </summary>
	public bool requiresTutorialTrue = true;
	
	public override void init (TreeItem treeItemReference)
	{
		base.init (treeItemReference);
		
		pdf = FacadeManager.dataFacade.persistantDataFacade.playerDataFacade;			
		cSF = FacadeManager.Instance.getItem ("facades.cutSceneFacade") as CutSceneFacade;
		
		if(!string.IsNullOrEmpty(cutsceneHasPlayedCondition))
			conditionalCutScene = cSF.getItem(cutsceneHasPlayedCondition) as CutScene;
		
		if(!string.IsNullOrEmpty(cutsceneNotPlayedCondition))
			conditionalNotCutScene = cSF.getItem(cutsceneNotPlayedCondition) as CutScene;

	
		// A condition with no name, or one whose lookup gives no CutScene, counts as met.
		if(this.activation == ActivationMethod.ON_AWAKE 	&& 
			(conditionalCutScene == null || conditionalCutScene.HasPlayed == true) 		&&
			(conditionalNotCutScene == null || conditionalNotCutScene.HasPlayed == false) 		&&
			this.requiresTutorialTrue == pdf.IsPlayerDoingTutorial)
		{			
			if(doWaitFrame)
			{
				// Firing is moved to the next Update so other objects can finish enabling first.
				isWaiting = true;
			}	
			else
			{
				if (!string.IsNullOrEmpty(this.eventToFire))
				{
					FacadeManager.Instance.publicDispatchEvent(this.eventToFire);
				}
				
				if(!string.IsNullOrEmpty(this.cutsceneToPlay))
				{
					cSF.Play(this.cutsceneToPlay);
				}
				
				// isDone stops a later trigger entry from firing again.
				isDone = true;
			}
					
		}		
	}
	
	
	public void Update()
	{
		// Runs once, because isWaiting is cleared at the end.
		if(isWaiting)
		{
			if (Debug.isDebugBuild) Debug.Log(this.name + " awoken");
		
			if (!string.IsNullOrEmpty(this.eventToFire))
			{
				if (Debug.isDebugBuild) Debug.Log(this.name + "******************************** Firing Event: " + eventToFire);
				FacadeManager.Instance.publicDispatchEvent(this.eventToFire);
			}			
			
			//only play the cutscene if it's the right type
			if(!string.IsNullOrEmpty(cutsceneToPlay))
			{
				if (Debug.isDebugBuild) Debug.Log(this.name + "******************************** Playing Cutscene: " + cutsceneToPlay);
				cSF.Play(cutsceneToPlay);
			}
			
			isDone = true;
			isWaiting = false;
		}
			
	}
	
	/// <summary>
	///	fires out an event when a collision occurs, used to start the cutscene.
	///	modified to set the complete switch using conditional state
	/// </summary>
	public void OnTriggerEnter(Collider other)
	{
		// Collision firing needs the player layer, the ON_COLLISION mode, the matching tutorial
		// state, and no earlier firing.
		if(pdf.IsPlayerDoingTutorial != this.requiresTutorialTrue || this.isDone || other.gameObject.layer != FacadeManager.PLAYER_LAYER || this.activation != ActivationMethod.ON_COLLISION)
			return;
		
		bool conditionMet = (conditionalCutScene == null || conditionalCutScene.HasPlayed) && (conditionalNotCutScene == null || !conditionalNotCutScene.HasPlayed);
		if( conditionMet )
		{	
			if(doWaitFrame)
			{
				isWaiting = true;
			}
			else
			{
				if (!string.IsNullOrEmpty(this.eventToFire))
				{
					FacadeManager.Instance.publicDispatchEvent(this.eventToFire);
				}			
				
				//only play the cutscene if it's the right type
				if(!string.IsNullOrEmpty(cutsceneToPlay))
				{
					cSF.Play(this.cutsceneToPlay);
				}
			}
		}
		
		// Marked done even when firing is deferred to Update. If the conditions fail, isDone stays
		// false so a later entry can try again.
		if(conditionMet)
			this.isDone = true; 
			
	}
}
