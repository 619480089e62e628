/*
 * Runs a trigger zone that hands the player to a custom area handler. Entering the sphere records
 * the player and forwards the event. activate() lights the area, can freeze the player and snap or
 * turn them toward a locator, and starts a camera transition. Update plays the snap over
 * snapPlayerTime seconds, and once the snap and any camera transition are both done it calls the
 * handler's activate. SetupHeroFactoryArea must run first, since setPlayer refuses every player
 * while the controller reference is null. deactivate reverses the lights, controls, override
 * animation and camera.
 */
using UnityEngine;

[RequireComponent (typeof (SphereCollider))]
[AddComponentMenu("Hero Factory/Hero Factory Area")]
public class GameItem_HeroFactoryArea : GameItem
{
	public bool disablePlayerOnTrigger = true;
	public Light mainLight;
	public Light kickLight;
	public bool snapPlayerOnTrigger = true;
	public Transform snapLocator;
	public float snapPlayerTime = 1.0f;
	public bool facePlayerOnTrigger = false;
	public Animation playerOverrideAnimation;
	
	public GameObject player;
	private TransitionCamera transitionCamera;
	private float lightIntensity = 1.0f;
	private float kickLightIntensity = 1.0f;
	
	private ThirdPersonController controller;
	/// <summary>
	/// Set when the area is ready for its custom handler; Update clears it and calls the handler's
	/// activate once no camera transition is running.
	/// </summary>
	private bool waitingToActivateArea = false;
	
	private float snapTimer = 0.0f;
	private bool snappingPlayer = false;
	private Transform snapStartTransform;
	
	private string playerOverrideAnimationName;
	
	private IHeroFactoryArea customAreaClass;
	private GameItem_HeroFactoryController hfController;
	
	/// <summary>
	/// Latches on the first accepted trigger enter; nothing here resets it, so later enters are
	/// ignored until it is set false again.
	/// </summary>
	public bool triggerActive = false;
	
	void Start()
	{
		transitionCamera = gameObject.GetComponent<TransitionCamera>();

		if (playerOverrideAnimation != null)
		{
			// The clip name is the segment after the first '@' in the Animation object's name,
			// e.g. "hero@wave" gives "wave"; a name without '@' makes this index throw.
			playerOverrideAnimationName = playerOverrideAnimation.name.Split('@')[1];
		}
		
		// Store our light intensity and set them to 0..
		if(mainLight != null)
		{
			// Lights start dark; their inspector intensities are kept so activate can restore them
			// and deactivate can zero them again.
			lightIntensity = mainLight.intensity;
			mainLight.intensity = 0.0f;
		}
		if(kickLight != null)
		{
			kickLightIntensity = kickLight.intensity;
			kickLight.intensity = 0.0f;
		}
	}
	
	public void SetupHeroFactoryArea(GameItem_HeroFactoryController _hfController, IHeroFactoryArea _customAreaClass)
	{
		customAreaClass = _customAreaClass;
		
		if(customAreaClass != null)
		{
			// Gives the handler a back reference so it can call into this area.
			customAreaClass.setArea(this);
		}
		else
		{
			if(Debug.isDebugBuild)
			{
				Debug.LogWarning("HERO FACTORY AREA >>>> Custom Class not found!");
			}
		}
		
		hfController = _hfController;
	}
	
	void Update()
	{
		if(snappingPlayer && player != null)
		{
			// The blend factor is taken before the timer advances, so the first frame uses 0;
			// SmoothStep clamps past the end and eases both ends, e.g. a quarter of the way
			// through gives about 0.16 and halfway gives 0.5.
			float lerpVal = Mathf.SmoothStep(0.0f, 1.0f, (snapTimer/snapPlayerTime));
			snapTimer += Time.deltaTime;
			
			// Should we face the player towards the locator? Or snap the player to the locators position and rotation?
			if(facePlayerOnTrigger == true)
			{
				Vector3 charTargetDirection = snapLocator.transform.position - controller.transform.position;
				// The vertical component is dropped so only yaw changes and the character stays
				// upright.
				Quaternion finalCharRotation = Quaternion.LookRotation(new Vector3(charTargetDirection.x, 0, charTargetDirection.z));
				controller.transform.rotation = Quaternion.Slerp(snapStartTransform.rotation, finalCharRotation, lerpVal);
				
				if(snapTimer > snapPlayerTime)
				{
					controller.transform.rotation = finalCharRotation;
					snapTimer = 0.0f;
					snappingPlayer = false;
					waitingToActivateArea = true;
				}
			}
			else
			{
				Vector3 charLerpPos = Vector3.Lerp(snapStartTransform.position, snapLocator.transform.position, lerpVal);
				Quaternion charLerpRot = Quaternion.Slerp(snapStartTransform.rotation, snapLocator.rotation, lerpVal);
				// Moving the CharacterController by the gap to the blended point, instead of
				// setting the position, keeps collision handling in effect.
				controller.GetCharacterController().Move(charLerpPos - controller.transform.position);
				controller.transform.rotation = charLerpRot;
			
				// Check if this time step is done.. but only when we are snapping the player. Could also be blending facing the player toward the locator..
				if(snapTimer > snapPlayerTime)
				{
					// Snap the rest of the way..
					Vector3 charSnapMove = snapLocator.transform.position - controller.transform.position;
					// This final move covers whatever distance the eased blend left between the
					// character and the locator.
					controller.GetCharacterController().Move(charSnapMove);
					controller.transform.rotation = snapLocator.transform.rotation;
				
					snapTimer = 0.0f;
					snappingPlayer = false;
					waitingToActivateArea = true;
				}
			}
		}
		
		// Without a TransitionCamera the handler fires on the first Update after waiting is set;
		// otherwise it waits for the transition to finish.
		if(waitingToActivateArea == true && (transitionCamera == null || transitionCamera.IsTransitioning == false))
		{
			waitingToActivateArea = false;
			if(customAreaClass != null)
			{
				customAreaClass.activate();
			}
		}
	}
	
	public bool setPlayer(GameObject _player)
	{
		// Refuses every player until SetupHeroFactoryArea has supplied the controller.
		if(hfController == null)
		{
			return false;
		}
		
		if(_player == null)
		{
			controller = null;
			player = null;
		}
		else
		{
			controller = _player.GetComponent(typeof(ThirdPersonController)) as ThirdPersonController;
			
			if(controller == null)
			{
				// On refusal the controller is already cleared, while player keeps its previous
				// value.
				return false;
			}
			else
			{
				player = _player;
				hfController.SetCurrentPlayer(player);
			}
		}
		
		return true;
	}
	
	public void NotifyPlayerChanged(GameObject _player)
	{
		if(customAreaClass != null)
		{
			customAreaClass.setPlayer(_player);
		}
	}
	
	public IHeroFactoryArea GetAreaClass()
	{
		return customAreaClass;
	}
	
	// Activate the area, turn on lights, cameras, and snap the player for the first time in..
    public void activate()
    {
		// Without an accepted player nothing is lit, frozen or snapped.
		if(controller == null)
		{
			return;
		}
		
		controller.followCamera.SetIdleCam(false);
		
		if(mainLight != null)
		{
			mainLight.intensity = lightIntensity;
		}
		
		if(kickLight != null)
		{
			kickLight.intensity = kickLightIntensity;
		}
		
		if(disablePlayerOnTrigger == true)
		{
			controller.DisableController();
		}
		
		if(snapPlayerOnTrigger == true || facePlayerOnTrigger == true)
		{
			snapTimer = 0.0f;
			snapStartTransform = controller.transform;
			snappingPlayer = true;
		}
		
		if(playerOverrideAnimation != null)
		{
			controller.SetSelfAnimating(true);
			// The crossfade uses the snap time, so the override pose blends in over the same
			// duration as the movement.
			player.animation.CrossFade(playerOverrideAnimationName, snapPlayerTime);
		}
		
		if(transitionCamera != null)
		{
			transitionCamera.Go();
		}
		
		hfController.SetCurrentArea(this);
		
		// Without a snap the handler can activate on the next Update; with one, Update sets this
		// when the snap ends.
		waitingToActivateArea = !snappingPlayer;
    }
	
	// Deactivate the are, turn off lights, reset the camera, blend out player anims, and enable all player controls..
	public void deactivate()
	{
		if(customAreaClass != null)
		{
			customAreaClass.deactivate();
		}
		
		if(mainLight != null)
		{
			mainLight.intensity = 0.0f;
		}
		
		if(kickLight != null)
		{
			kickLight.intensity = 0.0f;
		}
		
		if(disablePlayerOnTrigger == true)
		{
			// Requires a player accepted by setPlayer, because controller is dereferenced here.
			controller.EnableController();
		}
		
		if(snapPlayerOnTrigger == true)
		{
			snappingPlayer = false;
		}
		
		if(playerOverrideAnimation != null)
		{
			controller.SetSelfAnimating(false);
			// Blending the weight to 0 fades the override clip out after self animation has been
			// turned off.
			player.animation.Blend(playerOverrideAnimationName, 0);
		}
		
		
		if(transitionCamera != null)
		{
			transitionCamera.Back();
		}
	}
	
	void OnTriggerEnter(Collider other)
	{
		// Main camera colliders are ignored, and the handler is told of the enter even when
		// setPlayer refuses the object.
		if(customAreaClass != null && !triggerActive && other.gameObject != FacadeManager.gameSceneFacade.findMainCamera().gameObject)
		{
			setPlayer(other.gameObject);
			customAreaClass.onTriggerEnter(other.gameObject);
			triggerActive = true;
		}
	}
	
	void OnTriggerExit(Collider other)
	{
		// Exits skip the main camera too, but they are forwarded for any other collider and they
		// leave triggerActive set.
		if(other.gameObject == FacadeManager.gameSceneFacade.findMainCamera().gameObject)
			return;
		if(customAreaClass != null)
			customAreaClass.onTriggerExit();
	}
}
