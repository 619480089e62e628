/*
 * Drives a character's Unity Animation from per-frame movement data. initFrom loads seven
 * AnimStates from a settings path, sets their layers and wrap modes, and starts the idle clip.
 * Only after that does each Update feed speeds into the clip sets and choose one state. The choice
 * runs in priority order: an active jump, then death, strafe, run or walking backwards, walk, and
 * finally idle. Idle alternates a default loop with occasional one-shot special idles on a random
 * timer. Subclasses supply the metrics through GetCharacterController, and Jump and Land bracket a
 * jump from outside.
 */
using UnityEngine;

public abstract class CharacterAnimationBase : MonoBehaviour
{
    /// <summary>
    /// Index into animStates using the AnimStates_ constants. It is -1 until a state is first
    /// chosen, so the first still frame counts as entering idle.
    /// </summary>
    private int currentAnimState = AnimStates_None;
    /// <summary>
    /// Sized by AnimStates_Length so that each constant below indexes its own AnimState. The named
    /// fields alias the same objects.
    /// </summary>
    private AnimState[] animStates = new AnimState[AnimStates_Length];

    private AnimState idle, walk, run, walkBackwards, strafe, jump, death;

    private AnimationState currentAnimation;

    /// <summary>
    /// Seconds spent standing still, reset to 0 whenever a moving or death state is chosen.
    /// </summary>
    public float idleTimer = 0f;
    /// <summary>
    /// The idleTimer value after which the next special idle starts.
    /// </summary>
    public float nextSpecialIdleTime;
    /// <summary>
    /// True while a non-default idle clip is playing through once.
    /// </summary>
    private bool playingOneShotAnim;

    private bool jumping = false;
    private JumpDirection jumpDirection = 0;

    private bool isInitialised = false;

    #region Animation States

    private const int AnimStates_None = -1;
    private const int AnimStates_Idle = 0;
    private const int AnimStates_Walk = 1;
    private const int AnimStates_Run = 2;
    private const int AnimStates_WalkBackwards = 3;
    private const int AnimStates_Strafe = 4;
    private const int AnimStates_Jump = 5;
    private const int AnimStates_Death = 6;

    private const int AnimStates_Length = 7;

    #endregion

    public float IdleTimer {
        get { return idleTimer; }
    }

    /// <summary>
    /// An empty path, or a path missing from the data facade, leaves every AnimState null.
    /// </summary>
    private void loadSettings(string standardAnimsPath) {

	    if(standardAnimsPath == string.Empty) {
    		if(Debug.isDebugBuild)
				Debug.LogError("Standard Anims Path not set for " + gameObject.name);
			return;
       	}
        TreeItem standardAnims = FacadeManager.dataFacade.getItem( standardAnimsPath );
        if( standardAnims == null ) {
    		if(Debug.isDebugBuild)
				Debug.LogError("Could not find " + standardAnimsPath);
            return;
        }

        idle = animStates[AnimStates_Idle] = new AnimState(animation, standardAnims, "idle");
        walk = animStates[AnimStates_Walk] = new AnimState(animation, standardAnims, "walk");
        run = animStates[AnimStates_Run] = new AnimState(animation, standardAnims, "run");
        walkBackwards = animStates[AnimStates_WalkBackwards] = new AnimState(animation, standardAnims, "walkBackwards");
        strafe = animStates[AnimStates_Strafe] = new AnimState(animation, standardAnims, "strafe");
        jump = animStates[AnimStates_Jump] = new AnimState(animation, standardAnims, "jump");
        death = animStates[AnimStates_Death] = new AnimState(animation, standardAnims, "death");
    }

    public void initFrom(string standardAnimsPath) {
        loadSettings(standardAnimsPath);

	    // Loop is the default for every clip. Jump clips, non-default idle clips and the chosen
	    // death clip override it with ClampForever.
	    animation.wrapMode = WrapMode.Loop;

        if(strafe.Active) {
	        // Strafe and jump clips sit on layer 3, above the idle layer 1 and the base layer 0.
	        strafe["right"].layer = 3;
	        strafe["left"].layer = 3;
        }

        if(jump.Active) {
	        AnimationState jumpAnim = jump["vertical"];
	        AnimationState jumpAnim2 = jump["horizontal"];

	        jumpAnim.layer = 3;
	        // ClampForever holds the last frame until Land stops the clip.
	        jumpAnim.wrapMode = WrapMode.ClampForever;

	        jumpAnim2.layer = 3;
	        jumpAnim2.wrapMode = WrapMode.ClampForever;
	    }

	    // for each animation in idle AnimState, turn it down to idle layer and clamp if applicable
	    foreach(TreeItem child in idle) {
            if(child == null) {
                if(Debug.isDebugBuild)
                    Debug.LogError("Null item in idle AnimState! Aborting!");

                continue;
            }

	        AnimationState state = animation[child.Value.String];

            state.layer = 1;
	        if(child.getItem("default") == null) {
                // Special idles play at a tenth of normal speed and hold their final frame, so
                // normalizedTime can pass 1 and UpdateAnimation can tell the one-shot has ended.
                state.normalizedSpeed = 0.1f;
	            state.wrapMode = WrapMode.ClampForever;
            }
        }

	    // Syncs the base layer, stops all playback and starts the idle clip currently selected,
	    // which the AnimState constructor set to the default.
	    animation.SyncLayer(0);
	    animation.Stop();
	    animation.Play(idle.Selected.name);

        isInitialised = true;
    }

    public void Update() {
	    if(!isInitialised) return;

        ICharacterMetrics characterController = GetCharacterController();
	
	    // While the controller animates the character itself, this component changes nothing, not
	    // even clip speeds.
	    if(characterController.IsSelfAnimating())
		    return;

	    float speed = characterController.GetSpeed();
        float flatSpeed = characterController.GetOnTheSpotRotationalSpeed();

	    walk.SetSpeed(speed);
	    run.SetSpeed(speed);
	    walkBackwards.SetSpeed(speed);

	    // strafe is a bit different
	    if(flatSpeed == 0f)
		    strafe.SetSpeed(speed);
	    else
		    strafe.SetSpeed(flatSpeed);

        UpdateAnimation(characterController);
    }

    public void Jump(JumpDirection jumpDir, float jumpTime) {
	    if(!isInitialised || !jump.Active)
		    return;

        // A zero or negative jump time is ignored, which also keeps 1 / jumpTime finite.
        if(jumpTime < float.Epsilon)
            return;

	    jumping = true;
	    jumpDirection = jumpDir;
	    // Scaling by 1 / jumpTime makes the clip last jumpTime seconds at param 1: a 0.5 s jump
	    // plays at normalizedSpeed 2.
	    jump.SetSpeed(1f / jumpTime);
    }

    public void Apex() {
	    // as of writing this empty method is intentional
    }

    public void Land() {
	    if(!isInitialised || !jump.Active)
		    return;

	    // Stops the clip matching the direction stored by Jump. Any direction other than vertical
	    // maps to the horizontal clip.
	    if(jumpDirection == JumpDirection.Vertical)
		    animation.Stop(jump["vertical"].name);
	    else
		    animation.Stop(jump["horizontal"].name);

	    jumping = false;
    }

    private void UpdateAnimation( ICharacterMetrics characterController ) {
        // While jumping, the jump clip is crossfaded in every frame and none of the state logic
        // below runs.
        if(jumping) {
            if( jumpDirection == JumpDirection.Horizontal)
		        animation.CrossFade(jump["horizontal"].name);
	        else
		        animation.CrossFade(jump["vertical"].name);
	    }
        else if(!characterController.IsSelfAnimating()) {
            // Kept to detect a clip change at the end of the method and to choose the crossfade
            // time.
            AnimationState oldAnimationState = currentAnimation;
            int oldAnimationStateIndex = currentAnimState;

            float speed = characterController.GetSpeed();
            int strafeDirection = characterController.GetStrafeDirection();

        if(characterController.IsDead() && death.Active) {
	        if(currentAnimState != AnimStates_Death) {
		        // Only on the first dead frame: pick a random death clip, hold its last frame,
		        // place it above every other layer and rewind it.
		        death.Select(AnimState.Selection.Random);
		        death.Selected.wrapMode = WrapMode.ClampForever;
		        death.Selected.layer = 100;
		        death.Selected.normalizedTime = 0.0f;
	        }
	        else if(death.Selected.normalizedTime >= 1.0f) {
                SendMessage("DeathComplete", SendMessageOptions.DontRequireReceiver);
	        }

	        currentAnimState = AnimStates_Death;
            idleTimer = 0f;
        }
        else if(strafe.Active && strafeDirection != 0) {
	        currentAnimState = AnimStates_Strafe;

	        // A strafe direction of -1 means left; any other non-zero value means right.
	        if(strafeDirection == -1)
		        strafe.Select("left");
	        else
		        strafe.Select("right");

            idleTimer = 0f;
        }
	    else if(speed > characterController.GetWalkSpeed()) {
            if(walkBackwards.Active && characterController.IsMovingBackwards())
                currentAnimState = AnimStates_WalkBackwards;
            else
            currentAnimState = AnimStates_Run;

        idleTimer = 0f;
	    }
	    else if(speed > 0.5f) {
            if(walkBackwards.Active && characterController.IsMovingBackwards())
                currentAnimState = AnimStates_WalkBackwards;
            else
		        currentAnimState = AnimStates_Walk;

	        idleTimer = 0f;
	    }
        else {
            idleTimer += Time.deltaTime;

	        if(currentAnimState != AnimStates_Idle) {    // never played an idle
		        StartDefaultIdle();
                // Setting the old index to None makes the final crossfade use 0.3 s, even when
                // leaving death.
                oldAnimationStateIndex = AnimStates_None;
	        }
	        else if(playingOneShotAnim) {    // finished one shot anim
		        // The one-shot ends once normalizedTime passes 1, which ClampForever allows while
		        // it holds the last frame.
		        if(idle.Selected.normalizedTime > 1f) {
                    StartDefaultIdle();
                    oldAnimationStateIndex = AnimStates_None;
                }
	        }
	        else if(idleTimer > nextSpecialIdleTime) {    // ready for new idle anim
                StartRandomIdle();
                oldAnimationStateIndex = AnimStates_None;
            }

		    currentAnimState = AnimStates_Idle;
        }

        // The chosen state's current clip. If it differs from last frame's clip, it is rewound and
        // crossfaded with StopAll: instantly after death, over 0.3 s otherwise.
        currentAnimation = animStates[currentAnimState].Selected;

        if(oldAnimationState != currentAnimation) {
		    animStates[currentAnimState].Selected.normalizedTime = 0f;

            if(oldAnimationStateIndex == AnimStates_Death)
                animation.CrossFade(currentAnimation.name, 0f, PlayMode.StopAll);
            else
                animation.CrossFade(currentAnimation.name, 0.3f, PlayMode.StopAll);
        }
    }
    }

    /// <summary>
    /// Supplies speed, strafe direction, death and self-animation flags for the current frame.
    /// </summary>
    protected abstract ICharacterMetrics GetCharacterController();

    private void StartRandomIdle() {
        idle.Select(AnimState.Selection.RandomNotDefault);
	    idle.Selected.normalizedTime = 0f;
	    playingOneShotAnim = true;
    }

    private void StartDefaultIdle() {
        idle.Select(AnimState.Selection.Default);
	    playingOneShotAnim = false;

        // Schedules the next special idle between 1 and 2 times param seconds from now: with param
        // 10 and idleTimer 3, the value falls from 13 to 23.
        nextSpecialIdleTime = idleTimer + Random.Range(idle.Param, idle.Param * 2f);
    }
}
