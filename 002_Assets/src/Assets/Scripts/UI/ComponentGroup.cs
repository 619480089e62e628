/*
 * A nested GUI container that holds child groups, animated groups, buttons and text fields, and
 * passes localisation, visibility, drawing and per-frame updates down that tree. Child positions
 * are relative to their group, because drawing happens inside GUI.BeginGroup and hit-testing adds
 * each containingBox offset. A group can slide toward a target rect over several update calls and
 * then run a callback. init has to run before anything else, because it creates the child lists.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ComponentGroup : ScriptableObject{
	public delegate void ReturnFunction();
	
	public string name;
	
	// External variables
	public Rect containingBox;
	public int displayIndex;
	public bool isVisible;
	
	public string guiStyleName;
	public string skinPath;
	
	#region Movement variables
	/// <summary>
	/// Set to MOVING by move; update sets it back to STATIC on arrival.
	/// </summary>
	public ECompState currentMovementState;
	/// <summary>
	/// Holds the callback for the current move only; each move call replaces it, including with
	/// null.
	/// </summary>
	private ReturnFunction onMoveComplete = null;
	protected float moveSpeed = 0f;
	protected Rect targetRect;
	#endregion
	
	protected ScreenSuperclass parentScreen;
	protected string labelText;
	
	// Component variables
	protected List<ButtonSuperclass> buttons;
	protected List<TextFieldSuperclass> textFields;
	protected List<ComponentGroup> componentGroups;
	protected List<AnimatedComponentGroup> animatedComponentGroups;
	
	private bool hasAddedEmphasis = false;
	
	protected TreeItem localisationGroup;
	protected GUISkin gSkin;
	
	public string LabelText{
		get{return labelText;}
		set{labelText = value;}
	}
	
	#region setup Functions
	public virtual void init(
							string name,
							ScreenSuperclass parentScreen,
							Rect box, 
							string labelText,
							string skinPath,
							string guiStyleName){
		
		this.name = name;
		this.parentScreen = parentScreen;
		containingBox = box;
		this.labelText = labelText;
		
		this.guiStyleName = guiStyleName;
		this.skinPath = skinPath;
		
		buttons = new List<ButtonSuperclass>();
		textFields = new List<TextFieldSuperclass>();
		componentGroups= new List<ComponentGroup>();
		animatedComponentGroups = new List<AnimatedComponentGroup>();
		currentMovementState = ECompState.STATIC;
	}
	public virtual void initLocalisation(){
		// Without a localisation screen nothing is looked up, and the children are not localised
		// either.
		if(parentScreen.localisationScreen == null){
			return;							
		}

		localisationGroup = parentScreen.localisationScreen.getItem(name);
		// Only null or empty label text is replaced, so text given to init takes precedence over
		// the localisation entry; a missing entry leaves an empty string rather than null.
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
	}
	#endregion
	
	#region movement functions
	public void move(Rect target, float moveSpeed){
		move(target, moveSpeed, null);
	}
	public virtual void move(Rect target, float moveSpeed, ReturnFunction onMoveComplete ){
		// Starting a new move takes over from any move in progress, and the earlier callback is
		// dropped without running.
		this.onMoveComplete = onMoveComplete;
		this.moveSpeed = moveSpeed;
		currentMovementState = ECompState.MOVING;
		targetRect = target;
	}
	public virtual void moveComplete(){
		if(onMoveComplete!= null){onMoveComplete();}
	}
	#endregion
	
	#region setAsEmphasisOn
	public virtual void addRemoveEmphasisOn(Stack<string> path, bool doAdd){
		// Names are popped from the top of the stack, outermost first, and an empty path means
		// this group is the target. For example, with "bar" on top of "okBtn", this group pops
		// "bar" and passes the rest to its child bar, which pops "okBtn" and emphasises that
		// button.
		if(path.Count == 0){
			hasAddedEmphasis = doAdd;
			return;
		}
		string name = path.Pop();
		foreach(ComponentGroup group in componentGroups){
			if(group.name == name){
				group.addRemoveEmphasisOn(path,doAdd);			
			}
		}
		foreach(AnimatedComponentGroup group in animatedComponentGroups){
			if(group.name == name){
				group.addRemoveEmphasisOn(path,doAdd);
			}
		}
		// A button whose name matches is emphasised whatever remains in the path.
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
	#endregion
	
	#region events and event emmiters
	public virtual void setVisiblity(bool isShowing){
		// Fetches the localisation entry lazily if initLocalisation has not set it.
		if(localisationGroup == null && parentScreen.localisationScreen != null){
			localisationGroup = parentScreen.localisationScreen.getItem(name);
		}
		isVisible = isShowing;
		
		// Hiding clears only this group's flag; children keep their own flags, but onGUI and
		// update stop at a hidden parent, so the children are neither drawn nor updated.
		if(!isShowing){return;}
		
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
	}
	
	public virtual ButtonSuperclass getButtonOver(Vector2 absPos){
		
		// Adds this group's offset to the parent's origin, e.g. parent origin (10,20) and box at
		// (100,50) give (110,70), so a button at (5,5) sized 20x10 covers x 115..135 and y 75..85.
		absPos = new Vector2(absPos.x + containingBox.x, absPos.y + containingBox.y);
		ButtonSuperclass temp;
		// Unity's mouse y counts up from the bottom while GUI rects count down from the top, hence
		// the flip.
		Vector2 mousePos = new Vector2 (Input.mousePosition.x, Screen.height - Input.mousePosition.y);
		// Buttons are checked before child groups, and the first hit in list order is returned, so
		// a button in this group wins over an overlapping one in a child.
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
		// The skin is fetched once and cached; if it is missing, this group and its children are
		// not drawn, and the lookup is retried on the next call.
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
			// Example: a 100x50 box at (200,100) gives an emphasis rect at (190,95) sized 120x60,
			// with the same centre (250,125).
			Rect emphasisRect = new Rect(containingBox.x - containingBox.width*0.1f, containingBox.y - containingBox.height*0.1f, containingBox.width*1.2f, containingBox.height*1.2f);
			GUI.Label(emphasisRect, string.Empty, guiStyleName);
		}
		
		// Children draw inside this group, so their rects are relative to containingBox and
		// clipped to it.
		GUI.BeginGroup(containingBox, labelText, guiStyleName);
		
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
		
		GUI.EndGroup();
	}
	#endregion
	
	#region movement loop
	public virtual void update(){
		if(!isVisible){return;}
		
		foreach(ComponentGroup component in componentGroups){
			component.update();
		}
		
		foreach(AnimatedComponentGroup component in animatedComponentGroups){
			component.update();
		}		

		// Text fields are only drawn, not updated.
		foreach(ButtonSuperclass component in buttons){
			component.update(0);
		}

		if(currentMovementState == ECompState.MOVING){
			// The speed is scaled by the expected frame time over the actual one: with deltaTime
			// equal to EXPECTED_DELTA_TIME the speed passes through unchanged, and at double that
			// it halves.
			float move = this.moveSpeed * (AnimatedComponentGroup.EXPECTED_DELTA_TIME/getTime());
			containingBox = iTween.RectUpdate(containingBox, targetRect, move);
			// Snaps to the target once every rect value is within 1 of it, and sets STATIC before
			// the callback runs, so a callback can start a new move.
			if( Mathf.Abs(containingBox.x - targetRect.x) < 1 &&
					Mathf.Abs(containingBox.y - targetRect.y) < 1 && 
					Mathf.Abs(containingBox.width - targetRect.width) < 1&&
					Mathf.Abs(containingBox.height - targetRect.height) < 1){
				containingBox = targetRect;
				currentMovementState = ECompState.STATIC;
				moveComplete();
			}
		}
	}
	
	protected float getTime(){
		float t = Time.deltaTime;
		// While paused, deltaTime is near zero and the division in update would blow up, so twice
		// the expected frame time is used instead.
		if(Time.timeScale < float.Epsilon){
			//its a stop motion
			t = AnimatedComponentGroup.EXPECTED_DELTA_TIME * 2f;
		}

		return t;
	}
	#endregion
}
