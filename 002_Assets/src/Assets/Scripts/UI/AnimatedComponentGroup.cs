/*
 * Runs an immediate-mode GUI panel that plays optional intro, looping and outro sprite-strip
 * animations, slides between rectangles, and holds nested buttons, text fields, input fields,
 * plain and animated groups and one scroll bar. A caller runs init, registers strips with
 * addAnimation and children with the add methods, then calls update and onGUI every frame.
 * setVisiblity starts the intro or the outro. animate steps the strip and, when a strip ends,
 * calls introComplete, mainLoopComplete or outroComplete, which move on to the next state and fire
 * the stored callbacks. startIntro and startOutro hide the children, and introComplete shows them
 * again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class AnimatedComponentGroup : ScriptableObject{
	/// <summary>
	/// Signature shared by the move and animation completion callbacks.
	/// </summary>
	public delegate void ReturnFunction();
	
	public string name;	
	
	// External variables
	public Rect containingBox;

	// Internal variables
	public Rect stripBox; //region behind the base box
	/// <summary>
	/// Selects which strip is playing and how onGUI draws. NOT_ANIMATING draws the static style
	/// across the whole containingBox instead of a strip cell.
	/// </summary>
	public EAnimationState currentState = EAnimationState.NOT_ANIMATING;
	
	/// <summary>
	/// init derives animSpeed from this as seconds per frame: 12 gives a frame every 1/12 ≈ 0.083
	/// seconds.
	/// </summary>
	public int fPS;//frame rate
	public int displayIndex;
	
	#region Movement variables
	public ECompState currentMovementState;
	private ReturnFunction onMoveComplete = null;
	protected float moveSpeed = 0f;
	protected Rect startRect;
	protected Rect targetRect;
	#endregion
	
	#region Strip variables
	protected float animSpeed = 0f;
	protected float animTimer = 0f;
	
	/// <summary>
	/// Length of the strip now playing; set to -1 when the group falls back to its static style.
	/// </summary>
	protected int animNumFrames;
	/// <summary>
	/// Frames per row of the strip sheet, set by resetAnimVariables. Zero means the strip is
	/// narrower than one frame, and frame stepping is skipped.
	/// </summary>
	protected int animNumFramesWidth;
	protected int animCurrentFrame;
	protected float currentStripWidth;
	protected float currentStripHeight;
	
	protected bool isAnimPaused = false;
	#endregion
	
	// Static variables
	public static float EXPECTED_DELTA_TIME= 0.018f;
	protected ScreenSuperclass parentScreen;
	protected string labelText;

	protected string guiStyleName;
	protected string skinPath;
	
	// Component variables
	protected List<ButtonSuperclass> buttons;
	protected List<TextFieldSuperclass> textFields;
	protected List<ComponentGroup> componentGroups;
	protected List<AnimatedComponentGroup> animatedComponentGroups;
	protected List<InputTextFieldSuperclass> inputTextFields;
	
	protected ScrollBarSuperclass scrollBar;
	
	// Animation variables
	protected bool hasIntro = false;
	protected bool hasMainLoop = false;
	protected bool hasOutro = false;
	
	/// <summary>
	/// Number of animate calls to swallow before an intro or outro starts advancing.
	/// </summary>
	protected int delayFrames = 0;
	
	protected Rect introStripRect;
	protected Rect mainLoopStripRect;
	protected Rect outroStripRect;
	
	protected string introStyleName;
	protected string mainLoopStyleName;
	protected string outroStyleName;
	
	protected int introNumFrames;
	protected int mainLoopNumFrames;
	protected int outroNumFrames;
	
	private ReturnFunction onIntroComplete = null;
	private ReturnFunction onMainLoopComplete = null;
	private ReturnFunction onOutroComplete = null;
	
	/// <summary>
	/// When true, onGUI draws an enlarged copy behind the group. addRemoveEmphasisOn sets it when
	/// its path runs out at this group.
	/// </summary>
	private bool hasAddedEmphasis = false;

	protected string staticGuiStyleName;
	
	/// <summary>
	/// Gates update and onGUI. It stays true while the outro plays and is cleared only by
	/// outroComplete.
	/// </summary>
	public bool isVisible;
	
	protected TreeItem localisationGroup;
	/// <summary>
	/// Loaded lazily in onGUI from skinPath, then cached.
	/// </summary>
	protected GUISkin gSkin;
	#region setup Functions
	/// <summary>
	/// Must run before anything else, because it creates the child lists that every add, update and
	/// draw method iterates. Animations are registered separately through addAnimation.
	/// </summary>
	public virtual void init(
							string name,
							ScreenSuperclass parentScreen,
							Rect frameSize, 
							string labelText,
							string skinPath,
							string staticGuiStyleName,
							int fPS){
		
		this.name = name;
		this.fPS = fPS;animSpeed = 1f/fPS;
		this.parentScreen = parentScreen;
		containingBox = frameSize;
		
		this.staticGuiStyleName = staticGuiStyleName;
		this.skinPath = skinPath;
		
		currentState = EAnimationState.NOT_ANIMATING;
		
		buttons = new List<ButtonSuperclass>();
		textFields = new List<TextFieldSuperclass>();
		componentGroups= new List<ComponentGroup>();
		animatedComponentGroups = new List<AnimatedComponentGroup>();
		inputTextFields = new List<InputTextFieldSuperclass>();
		currentMovementState = ECompState.STATIC;
	}
	/// <summary>
	/// Without a localisation screen it returns before reaching the children, so none of them are
	/// localised either. labelText is filled only when empty, from the item matching this group's
	/// name or else the empty string, and then the call cascades to every child list.
	/// </summary>
	public virtual void initLocalisation(){
		if(parentScreen.localisationScreen == null){
			return;							
		}

		localisationGroup = parentScreen.localisationScreen.getItem(name);
		if(labelText == null || labelText.Length == 0){
			if(localisationGroup != null){
				labelText = localisationGroup.Value.String;
			}else{
				labelText = string.Empty;						
			}
		}
		
		foreach(ComponentGroup component in componentGroups){
			component.initLocalisation();
		}
		foreach(AnimatedComponentGroup component in animatedComponentGroups){
			component.initLocalisation();
		}
		foreach(ButtonSuperclass component in buttons){
			component.initLocalisation();
		}
		foreach(TextFieldSuperclass component in textFields){
			component.initLocalisation();
		}
		foreach(InputTextFieldSuperclass component in inputTextFields){
			component.initLocalisation();
		}
	}
	
	/// <summary>
	/// Builds a fresh instance from the same init arguments and re-registers whichever of the three
	/// strips exist. The copy gets no completion callbacks, no children and no scroll bar, and it
	/// starts idle and static.
	/// </summary>
	public AnimatedComponentGroup clone(){
		AnimatedComponentGroup agc = (AnimatedComponentGroup)ScriptableObject.CreateInstance(typeof(AnimatedComponentGroup));
		agc.init(this.name,
									this.parentScreen,
									this.containingBox,
									this.labelText,
									this.skinPath,
									this.staticGuiStyleName,
									this.fPS
				);
		if(hasIntro){
			agc.addAnimation(EAnimationState.INTRO,
						this.introStripRect,
						this.introStyleName,
						this.introNumFrames);
		}
		if(hasMainLoop){
			agc.addAnimation(EAnimationState.MAIN_LOOP,
						this.mainLoopStripRect,
						this.mainLoopStyleName,
						this.mainLoopNumFrames);
		}
		if(hasOutro){
			agc.addAnimation(EAnimationState.OUTRO,
						this.outroStripRect,
						this.outroStyleName,
						this.outroNumFrames);
		}
		
		return agc;
	}
	
	
	#endregion
	#region movement functions
	public void move(Rect target, float moveSpeed){
		move(target, moveSpeed, null);
	}
	/// <summary>
	/// Only records the target. update does the stepping and calls moveComplete once the box is
	/// within one unit of the target.
	/// </summary>
	public virtual void move(Rect target, float moveSpeed, ReturnFunction onMoveComplete ){
		this.onMoveComplete = onMoveComplete;
		this.moveSpeed = moveSpeed;
		currentMovementState = ECompState.MOVING;
		targetRect = target;
		startRect= containingBox;
	}
	public virtual void moveComplete(){
		if(onMoveComplete!= null){onMoveComplete();}
	}
	#endregion
	
	#region state control functions
	
	#region animation	
	public virtual void addAnimation(EAnimationState stateToAdd, 
													Rect stripRect, 
													string stripGUIStyleName, 
													int numFrames){
		addAnimation(stateToAdd, stripRect, stripGUIStyleName, numFrames, null);	
	}
												
	/// <summary>
	/// Each state keeps a single strip, so calling again for the same state overwrites its rect,
	/// style, frame count and callback. Other enum values are ignored.
	/// </summary>
	public virtual void addAnimation(EAnimationState stateToAdd , 
													Rect stripRect, 
													string stripGUIStyleName, 
													int numFrames, 
													ReturnFunction onAnimComplete){
		switch(stateToAdd){
		case EAnimationState.INTRO:
			introStripRect = stripRect;
			introStyleName = stripGUIStyleName;
			introNumFrames = numFrames;
			hasIntro = true;
			onIntroComplete = onAnimComplete; 
			break;
		case EAnimationState.MAIN_LOOP:
			mainLoopStripRect = stripRect;
			mainLoopStyleName = stripGUIStyleName;
			mainLoopNumFrames = numFrames;
			hasMainLoop = true;
			onMainLoopComplete = onAnimComplete;
			break;
		case EAnimationState.OUTRO:	
			outroStripRect = stripRect;
			outroStyleName = stripGUIStyleName;
			outroNumFrames = numFrames;
			hasOutro = true;	
			onOutroComplete = onAnimComplete;
			break;
		}
	}
	

	/// <summary>
	/// Plays and then sets the pause flag, so update skips animate and the strip stays on the
	/// chosen frame.
	/// </summary>
	public virtual void goToAndStop(EAnimationState animToGoTo, int frame){
		goToAndPlay(animToGoTo, frame);
		isAnimPaused = true;
	}
	/// <summary>
	/// With 24 frames, a requested frame of 0 becomes 1 and 50 becomes 24. If the strip is narrower
	/// than the box, the state switches but no frame is set.
	/// </summary>
	public virtual void goToAndPlay(EAnimationState animToGoTo, int frame){
		isAnimPaused = false;
		switch(animToGoTo){
		case EAnimationState.INTRO:
			stripBox = introStripRect;
			guiStyleName= introStyleName;
			animNumFrames = introNumFrames;
			currentState = EAnimationState.INTRO;
			break;
		case EAnimationState.MAIN_LOOP:
			stripBox = mainLoopStripRect;
			guiStyleName= mainLoopStyleName;
			animNumFrames = mainLoopNumFrames;
			currentState = EAnimationState.MAIN_LOOP;
			break;
		case EAnimationState.OUTRO:
			stripBox = outroStripRect;
			guiStyleName= outroStyleName;
			animNumFrames = outroNumFrames;
			currentState = EAnimationState.OUTRO;
			break;
		}
		
		// Must follow the switch, because it reads the stripBox just chosen.
		resetAnimVariables();
		
		if(animNumFramesWidth == 0){
			if(Debug.isDebugBuild){
				Debug.LogWarning("Divide by zero prevented. Game has not reached critical mass.");
			}
			return;
		}
		
		setFrame(Mathf.Max(Mathf.Min(frame,animNumFrames),1));	
	}
	
	/// <summary>
	/// Does nothing unless an intro was registered. It hides every child so they reappear only in
	/// introComplete, and animate skips the next two calls.
	/// </summary>
	public virtual void startIntro(){
		if(!hasIntro){return;}

		stripBox = introStripRect;
		guiStyleName= introStyleName;
		resetAnimVariables();
		
		delayFrames = 2; // Delay the intro by two frames.  This can be changed if necessary.
		
		animNumFrames = introNumFrames;
		currentState = EAnimationState.INTRO;
		
		foreach(ComponentGroup component in componentGroups){
			component.setVisiblity(false);
		}
		foreach(AnimatedComponentGroup component in animatedComponentGroups){
			component.setVisiblity(false);
		}
		foreach(ButtonSuperclass component in buttons){
			component.setVisiblity(false);
		}
		foreach(TextFieldSuperclass component in textFields){
			component.setVisiblity(false);
		}
		foreach(InputTextFieldSuperclass component in inputTextFields){
			component.setVisiblity(false);
		}
	}
	
	/// <summary>
	/// Reached from animate after the intro's last frame. It reveals the children, fires the
	/// callback, then moves on to the main loop or the static style.
	/// </summary>
	public virtual void introComplete(){

		foreach(ComponentGroup component in componentGroups){
			component.setVisiblity(true);
		}
		foreach(AnimatedComponentGroup component in animatedComponentGroups){
			component.setVisiblity(true);
		}
		foreach(ButtonSuperclass component in buttons){
			component.setVisiblity(true);
		}
		foreach(TextFieldSuperclass component in textFields){
			component.setVisiblity(true);
		}
		foreach(InputTextFieldSuperclass component in inputTextFields){
			component.setVisiblity(true);
		}
		
		if(onIntroComplete != null){
			onIntroComplete();
		}
		startMainLoop();
	}
	/// <summary>
	/// Without a main loop the group settles on the static style with NOT_ANIMATING. onGUI then
	/// draws across the whole containingBox, so the leftover stripBox no longer matters.
	/// </summary>
	public virtual void startMainLoop(){
		if(!hasMainLoop){ //no longer loops, must be static
			guiStyleName = staticGuiStyleName;
			animNumFrames = -1;
			currentState = EAnimationState.NOT_ANIMATING;
			return;
		}
		
		stripBox = mainLoopStripRect;
		guiStyleName= mainLoopStyleName;
		resetAnimVariables();

		animNumFrames = mainLoopNumFrames;
		currentState = EAnimationState.MAIN_LOOP;
	}
	
	/// <summary>
	/// Fires the callback once per pass and restarts the same strip, so the loop never ends by
	/// itself.
	/// </summary>
	public virtual void mainLoopComplete(){
		if(onMainLoopComplete != null){
			onMainLoopComplete();
		}
		startMainLoop();
	}
	/// <summary>
	/// Mirrors startIntro. The children are hidden when the outro starts, not when it ends.
	/// </summary>
	public virtual void startOutro(){
		if(!hasOutro){return;}

		stripBox = outroStripRect;
		guiStyleName= outroStyleName;
		resetAnimVariables();
		
		delayFrames = 2; // Delay the outro by two frames. This can be changed if necessary.
		
		animNumFrames = outroNumFrames;
		currentState = EAnimationState.OUTRO;
		foreach(ComponentGroup component in componentGroups){
			component.setVisiblity(false);
		}
		foreach(AnimatedComponentGroup component in animatedComponentGroups){
			component.setVisiblity(false);
		}		
		foreach(ButtonSuperclass component in buttons){
			component.setVisiblity(false);
		}
		foreach(TextFieldSuperclass component in textFields){
			component.setVisiblity(false);
		}
		foreach(InputTextFieldSuperclass component in inputTextFields){
			component.setVisiblity(false);
		}
	}
	/// <summary>
	/// Columns per row: a strip 400 wide over a box 100 wide gives 4. The counter and timer return
	/// to zero, so the next advance shows frame 1.
	/// </summary>
	private void resetAnimVariables(){
		animTimer = 0;
		animCurrentFrame = 0;
						
		currentStripWidth = stripBox.width;
		currentStripHeight = stripBox.height;
		animNumFramesWidth = Mathf.FloorToInt(stripBox.width/containingBox.width);
	}
	
	/// <summary>
	/// Clearing isVisible here finally stops update and onGUI after an outro started by
	/// setVisiblity(false).
	/// </summary>
	public virtual void outroComplete(){
		isVisible = false;
		if(onOutroComplete != null){
			onOutroComplete();
		}
	}
	#endregion
	
	#region setAsEmphasisOn
	/// <summary>
	/// Pops one child name per level. When the stack is empty, the group reached sets its own
	/// emphasis flag. The same Stack instance is passed down, so each recursion consumes entries
	/// before later matching siblings see it. Buttons whose name equals the popped name get
	/// emphasis added or removed directly.
	/// </summary>
	public virtual void addRemoveEmphasisOn(Stack<string> path, bool doAdd){
		if(path.Count == 0){
			hasAddedEmphasis = doAdd;
			return;
		}
		string name = path.Pop();
		foreach(ComponentGroup group in componentGroups){
			if(group.name == name){ //path doesn't have to be valid this way
				group.addRemoveEmphasisOn(path,doAdd);			
			}
		}
		foreach(AnimatedComponentGroup group in animatedComponentGroups){
			if(group.name == name){ //path doesn't have to be valid this way
				group.addRemoveEmphasisOn(path,doAdd);
			}
		}
		foreach(ButtonSuperclass btn in buttons){
			if(btn.name == name){
				if(doAdd){
					btn.addEmphasis();
				}else{
					btn.removeEmphasis();
				}
			}
		}
	}
	#endregion
	
	#endregion
	
	#region internal components functions
	public virtual void addComponentGroup(ComponentGroup componentGroup){
		componentGroups.Add(componentGroup);
	}
	
	public virtual void addAnimatedComponentGroup(AnimatedComponentGroup animatedComponentGroup ){
		animatedComponentGroups.Add(animatedComponentGroup);
	}
	
	public virtual void addButton(ButtonSuperclass btn){
		buttons.Add(btn);
	}
	public virtual void addTextfield(TextFieldSuperclass tf){
		textFields.Add(tf);
	}
	public virtual void addInputTextfield(InputTextFieldSuperclass tf){
		inputTextFields.Add(tf);
	}
	/// <summary>
	/// Holds only one scroll bar; each call replaces the previous one.
	/// </summary>
	public virtual void addScrollBar(ScrollBarSuperclass sB){
		scrollBar = sB;
	}
	#endregion
	#region events and event emmiters
	/// <summary>
	/// Hiding a visible group that has an outro starts the outro and returns with isVisible still
	/// true, so it keeps animating until outroComplete hides it. Otherwise isVisible follows the
	/// argument. Hiding touches no children, which stop updating and drawing because this group's
	/// update and onGUI return early.
	/// </summary>
	public virtual void setVisiblity(bool isShowing){

		if(localisationGroup == null && parentScreen.localisationScreen != null){
			localisationGroup = parentScreen.localisationScreen.getItem(name);
		}
		if(isVisible && !isShowing && hasOutro){
			startOutro();
			return;
		}
		isVisible = isShowing;
		
		if(!isShowing){return;}
		
		// Showing restarts something only when the group is idle; a group already mid-strip just
		// becomes visible. With an intro, the children wait for introComplete; otherwise they are
		// shown now and the main loop or static style starts.
		if(currentState == EAnimationState.NOT_ANIMATING){
			if(hasIntro){
				startIntro();
			}else{
				foreach(ComponentGroup component in componentGroups){
					component.setVisiblity(isShowing);
				}
				foreach(AnimatedComponentGroup component in animatedComponentGroups){
					component.setVisiblity(isShowing);
				}
				foreach(ButtonSuperclass component in buttons){
					component.setVisiblity(isShowing);
				}
				foreach(TextFieldSuperclass component in textFields){
					component.setVisiblity(isShowing);
				}
				foreach(InputTextFieldSuperclass component in inputTextFields){
					component.setVisiblity(isShowing);
				}
				if(hasMainLoop){
					startMainLoop();
				}else{ //static
					stripBox = containingBox;
					guiStyleName= staticGuiStyleName;
					currentState = EAnimationState.NOT_ANIMATING;
				}
			}
		}
	}
	

	
	/// <summary>
	/// absPos is the parent's origin, and adding this group's own position gives its origin. Mouse
	/// y is flipped because Input counts from the bottom of the screen and GUI from the top. Own
	/// buttons are checked first, then groups, then animated groups. The first visible hit wins,
	/// and hidden groups are not searched.
	/// </summary>
	public virtual ButtonSuperclass getButtonOver(Vector2 absPos){
		
		absPos = new Vector2(absPos.x + containingBox.x, absPos.y + containingBox.y);
		ButtonSuperclass temp;
		Vector2 mousePos = new Vector2 (Input.mousePosition.x, Screen.height - Input.mousePosition.y);
		foreach(ButtonSuperclass btn in buttons){
			Rect btnAbs = new Rect(absPos.x + btn.containingBox.x, absPos.y + btn.containingBox.y, btn.containingBox.width, btn.containingBox.height);
			if(btn.isVisible && btnAbs.Contains(mousePos)){ 
				return btn;
			}
		}
		foreach(ComponentGroup group in componentGroups){
			if(group.isVisible){
				temp = group.getButtonOver(absPos);
				if(temp != null){return temp;}
			}
		}
		foreach(AnimatedComponentGroup group in animatedComponentGroups){
			if(group.isVisible){
				temp = group.getButtonOver(absPos);
				if(temp != null){return temp;}
			}
		}
		return null;
	}
	#endregion
	#region drawing functions
	public virtual void onGUI(){
		if(!isVisible){return;}
		if(gSkin == null){ 
			gSkin = FacadeManager.Instance.getItem(skinPath).Value.GUISkin;
			if(gSkin == null){
				if(Debug.isDebugBuild){
					Debug.LogWarning("GUISkin doesn't exist: " + skinPath);
				}
				return;
			}
		}
		GUI.skin = gSkin ;
		
		// This draws the emphasized shadow: an enlarged copy of the object behind it.
		if(hasAddedEmphasis){
			// Adds a 10% margin on every side: a box of (10,10,100,50) gives (0,5,120,60). It is
			// drawn before the group, so it sits behind it.
			Rect emphasisRect = new Rect(containingBox.x - containingBox.width*0.1f, containingBox.y - containingBox.height*0.1f, containingBox.width*1.2f, containingBox.height*1.2f);
			GUI.Label(emphasisRect, string.Empty, guiStyleName);
		}
		
		// While animating, the outer group clips to containingBox and the inner group draws the
		// whole strip offset by stripBox's negative position, so only the current cell shows. The
		// inner group closes at once. The outer group stays open so children draw relative to
		// containingBox, and the final EndGroup closes it.
		if(currentState != EAnimationState.NOT_ANIMATING){
			GUI.BeginGroup(containingBox);
				GUI.BeginGroup(stripBox," ",guiStyleName);
				GUI.EndGroup();
		}else{
			GUI.BeginGroup(containingBox, " ", guiStyleName);
		}
		
		foreach(ComponentGroup component in componentGroups){		
			component.onGUI();
		}
		
		foreach(AnimatedComponentGroup component in animatedComponentGroups){
			component.onGUI();
		}		

		foreach(ButtonSuperclass component in buttons){
			component.onGUI();
		}
		
		foreach(TextFieldSuperclass component in textFields){
			component.onGUI();
		}
		
		foreach(InputTextFieldSuperclass component in inputTextFields){
			component.onGUI();
		}
		
		if(scrollBar != null){
			// The value is written back on every draw, so the scroll bar object keeps the user's
			// position.
			scrollBar.scrollBarValue = GUI.VerticalScrollbar (scrollBar.containingBox, scrollBar.scrollBarValue, scrollBar.size, scrollBar.topValue, scrollBar.bottomValue);
		}
		
		GUI.EndGroup();
	}
	/// <summary>
	/// Presses are dropped while the button is locked or moving, or while the help dialog shows.
	/// Otherwise they go to the parent screen.
	/// </summary>
	protected virtual void onButtonPress(ButtonSuperclass btnPressed){
		if(btnPressed.isLocked || btnPressed.isMoving || FacadeManager.screenFacade.isHelpDialogShowing()){
			return;
		}
		
		parentScreen.onButtonPress(btnPressed); // Kickback function for button presses. This is important for buttons being able to call stuff from another class
	}
	#endregion
	#region animation/movement loop
	/// <summary>
	/// Steps the children first (text and input fields are not updated here), then the move, then
	/// the strip.
	/// </summary>
	public virtual void update(){
		if(!isVisible){return;}
		
		foreach(ComponentGroup component in componentGroups){
			component.update();
		}
		
		foreach(AnimatedComponentGroup component in animatedComponentGroups){
			component.update();
		}		

		foreach(ButtonSuperclass component in buttons){
			component.update(0);
		}

		if(currentMovementState == ECompState.MOVING){
			// Scales speed by expected over actual frame time: a speed of 10 becomes 5 when a
			// frame takes 0.036 s.
			float move = this.moveSpeed * (EXPECTED_DELTA_TIME/getTime());
			containingBox = iTween.RectUpdate(containingBox, targetRect, move);
			// Snaps once all four edges are within one unit, so the move ends exactly on target.
			// moveComplete fires once, because the state leaves MOVING.
			if( Mathf.Abs(containingBox.x - targetRect.x) < 1 &&
					Mathf.Abs(containingBox.y - targetRect.y) < 1 && 
					Mathf.Abs(containingBox.width - targetRect.width) < 1&&
					Mathf.Abs(containingBox.height - targetRect.height) < 1){
				containingBox = targetRect;
				currentMovementState = ECompState.STATIC;
				moveComplete();
			}
		}
		
		if(currentState == EAnimationState.NOT_ANIMATING || isAnimPaused){return;}
		animate();
	}
	
	/// <summary>
	/// When timeScale is effectively zero, Unity's deltaTime is zero too, so a fixed 0.036 s is
	/// returned. This keeps strips and moves stepping and keeps the division in update off zero.
	/// </summary>
	protected float getTime(){
		float t = Time.deltaTime;
		if(Time.timeScale < float.Epsilon){
			//its a stop motion
			t = EXPECTED_DELTA_TIME * 2f;
		}

		return t;
	}
	
	
	
	/// <summary>
	/// Accumulates time and does nothing until a full animSpeed has built up. When more than one
	/// interval has piled up, the loop adds extra frames to catch up. The timer is zeroed at the
	/// end, which drops any remainder.
	/// </summary>
	public virtual void animate(){
		if(delayFrames > 0){delayFrames--;return;}

		
		animTimer += getTime();
		if(animTimer < animSpeed){return;}
		if(animTimer - animSpeed >= animSpeed){
			do{
				animCurrentFrame++;
				animTimer -= animSpeed;
			}while((animTimer) >= animSpeed);
		}

		// The end check runs before the final increment. When the handler starts another strip,
		// its reset leaves the counter at 0, so the increment below lands on frame 1 of the new
		// strip.
		if(animCurrentFrame >= animNumFrames){
			switch(currentState){
			case EAnimationState.INTRO:
				currentState = EAnimationState.NOT_ANIMATING;
				introComplete();
				break;
			case EAnimationState.MAIN_LOOP:
				currentState = EAnimationState.NOT_ANIMATING;
				mainLoopComplete();
				break;
			case EAnimationState.OUTRO:
				currentState = EAnimationState.NOT_ANIMATING;
				outroComplete();
				break;
			}
		}
		
		if(animNumFramesWidth == 0){
			if(Debug.isDebugBuild){
				Debug.LogWarning("Divide by zero prevented. Game has not reached critical mass.");
			}
			return;
		}
		animCurrentFrame++;
		setFrame(animCurrentFrame);
		
		animTimer = 0;		
	}
	
	/// <summary>
	/// Frames are 1-based and laid out row by row. With 4 columns and a 100×50 box, frame 6 gives
	/// column 1 and row 1. stripBox then moves to (-100,-50), placing that cell inside the clipped
	/// box.
	/// </summary>
	protected virtual void setFrame(int frame){
		animCurrentFrame = frame;
		float xPos = ((frame - 1)%animNumFramesWidth)* containingBox.width;
		float yPos = Mathf.FloorToInt((float)(((frame - 1)/animNumFramesWidth)))* containingBox.height;
		stripBox = new Rect(-xPos, -yPos, currentStripWidth, currentStripHeight);
	}
	#endregion
}
