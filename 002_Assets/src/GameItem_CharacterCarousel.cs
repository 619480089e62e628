/*
 * Runs a five-stand hero selection carousel: init builds a ring of heroes from the avatar data and
 * finds the saved current hero, and Start lays those heroes onto five stands around a pivot,
 * centred on stand index 2. SkipToNext and SkipToPrevious start a timed pivot turn that Update
 * eases along, and FinishRotation then reloads the stand that has just moved to the far side with
 * the hero next in line. Each finished turn writes the chosen hero and skeleton id back to the
 * player data and tells the select screen. activate and deactivate hand the player between this
 * carousel and the owning area, and receiveEvent maps incoming events onto these calls.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[AddComponentMenu("Hero Factory/Character Carousel")]
public class GameItem_CharacterCarousel : GameItem, IHeroFactoryArea {
	
	private enum Direction { Next, Previous };
	
	/// <summary>
	/// One slot on the ring, pairing the stand object with the skeleton on it, that skeleton's id
	/// token, the hero it shows and the event used to reload it.
	/// </summary>
	private struct Stand {
			public GameObject standObject;
			public GameObject skeleton;
			public string skelId;
			public Hero hero;
			public TreeItem changeHeroEvent;
	};
	
	public struct Hero {
		public string name;
		public TreeItem item;
	};
			
	//Main access
	public KickStart kS = null;
	private GameItem_HeroFactoryArea area;
	
	//Heroes
	private TreeItem avatarData = null;
	private Hero[] heroList;
	private int numHeroes;
	private int currentHero;
	
	//Stands and parent
	private GameObject pivot;
	private bool triggerActive;
	/// <summary>
	/// Fixed at five slots; indices come from the "_NN" suffix of child names, and index 2 is the
	/// middle stand that starts as the selected one.
	/// </summary>
	private Stand[] stands = new Stand[5] ;
	private int currentStand = 2;
	
	//Rotation Values
	private Direction direction;
	private Quaternion startRotation;
	private Quaternion endRotation;
	/// <summary>
	/// Degrees the pivot turns per step; five steps make 55, the amount FinishRotation turns a
	/// reloaded stand by.
	/// </summary>
	private const float dAngle = 11.0f;
	public GameObject playerObject;
	public float rotateTime = 2.0f;
	private const int numStands = 5;
	private float rotateTimer;
	private bool rotating;
	
	//State
	private bool carouselEnabled = false;
	
	//Screen Events
	private TreeItem screenSelectHeroEvent = null;
	
	//Next hero to appear on other side of character screen
	private Hero heroToChangeTo;

	//Initialisation function to setup link to dataFacade
	public override void init(TreeItem treeItemReference) {
		this.treeItemReference = treeItemReference;
		kS = FacadeManager.kickStart;
	
		//get list of hero clips in here
		avatarData = FacadeManager.dataFacade.getItem("persistantDataFacade.playerDataFacade.avatarDataFacade");
		string currentHeroName = FacadeManager.dataFacade.getItem("persistantDataFacade.playerDataFacade.currentHero").Value.String;
		
		// The hero ring is as long as the avatar data's children; if none matches the saved name,
		// currentHero keeps its default of 0.
		numHeroes = avatarData.numItems;
		heroList = new Hero[numHeroes];
		
		int i = 0;
		//Lookup all the children and link them to the skeleton variables
		foreach(TreeItem HFItem in avatarData.items) {
			heroList[i].name = HFItem.getId();
			heroList[i].item = HFItem;
			
			if (heroList[i].name == currentHeroName)
			{
				currentHero = i;
			}
			
			i++;
		}
	}
	
	// Use this for initialization
	void Start () {
		
		//Get the player and swap previous for it
    	GameObject previousPlayer = FacadeManager.gameSceneFacade.findPlayer().gameObject;
		// Reparents the existing player under the carousel, and the skeleton with the same name is
		// then treated as the middle one below.
		previousPlayer.transform.parent = transform;
		
		ThirdPersonPlayerAttack playerAttack = previousPlayer.GetComponent(typeof(ThirdPersonPlayerAttack)) as ThirdPersonPlayerAttack;
		playerAttack.enableAiming = false;
		
		//Find the pivot
		List<GameObject> foundPivots = findAllChildrenWhosNameIncludes(this.gameObject, "Carousel Pivot");
		pivot = foundPivots[0];
		
		
		//Find the stands
		List<GameObject> foundStands = findAllChildrenWhosNameIncludes(this.gameObject, "HeroManager_Stand");
		foreach(GameObject go in foundStands) {
			string[] tokens = go.name.Split('_');
			// A name such as "HeroManager_Stand_03" splits into three tokens, and "03" minus one
			// gives index 2.
			int standIndex = int.Parse(tokens[2]) - 1;
			stands[standIndex].standObject = go;
		}
		
		//Set all the "new" moving positions correctly (accounting for the wrap around)
		stands[0].hero = PrevPrev;
		stands[1].hero = Prev;
		stands[2].hero = Current;
		stands[3].hero = Next;
		stands[4].hero = NextNext;
		
		//Find the skeletons and parent them to their stands
		List<GameObject> foundSkeletons = findAllChildrenWhosNameIncludes(this.gameObject, "PlayerSkeleton");
		foreach(GameObject go in foundSkeletons) {
			
			if(go.name == previousPlayer.name)
			{
				// Renaming the player's skeleton makes it land on index 2, the current stand,
				// whatever its old suffix was.
				go.name = "PlayerSkeleton_03";
			}
			
			string[] tokens = go.name.Split('_');
			int standIndex = int.Parse(tokens[1]) - 1;
			
			stands[standIndex].skeleton = go;
			// The unparsed token such as "03" is kept, since it keys the change event and is
			// stored as currentSkeleton.
			stands[standIndex].skelId = tokens[1];
			
			stands[standIndex].changeHeroEvent = FacadeManager.Instance.getItem("events.HeroManager.heroChange" + stands[standIndex].skelId);
			stands[standIndex].changeHeroEvent.getItem("hero").Value.String = stands[standIndex].hero.name;
			
			// The middle skeleton is the player, so it is not reloaded or parented here; activate
			// parents it when the carousel is entered.
			if (standIndex != (currentStand))
			{
				FacadeManager.Instance.publicDispatchEvent(stands[standIndex].changeHeroEvent);
				
				ParentSkeletonToStand(standIndex);
			}
		}
		
		//Screen Events
		screenSelectHeroEvent = FacadeManager.Instance.getItem( "events.HF_Character_Select.selectHero" );
		
		rotating = false;
	}
	
	private void ParentSkeletonToStand(int index)
	{
		// The skeleton is moved through its CharacterController by the world-space gap to the
		// stand before parenting, so it arrives on the stand rather than keeping its old offset
		// under the new parent.
		Transform standTransform = stands[index].standObject.transform.FindChild("Stand");
		
		//Move it into the right position - BEFORE PARENTING
		CharacterController charController = stands[index].skeleton.GetComponent(typeof(CharacterController)) as CharacterController;	
		Vector3 difference = standTransform.position - stands[index].skeleton.transform.position;
		charController.Move(difference);
		
		//Parent it correctly
		stands[index].skeleton.transform.parent = standTransform;
		
		ThirdPersonController heroController = stands[index].skeleton.GetComponent(typeof(ThirdPersonController)) as ThirdPersonController;
		Vector3 forward = standTransform.TransformDirection(Vector3.forward);
		heroController.SetFacingDirection(forward);
	}
	
	// Update is called once per frame
	private void Update () {
		if(rotating) {
			// SmoothStep eases t = rotateTimer / rotateTime, so with rotateTime 2 the turn starts
			// and ends slowly; the timer grows after the pose is set, and FinishRotation snaps to
			// the exact end.
			float moveDelta = Mathf.SmoothStep(0.0f, 1.0f, rotateTimer / rotateTime);
					
			pivot.transform.rotation = Quaternion.Slerp(startRotation, endRotation, moveDelta);
			
			rotateTimer += Time.deltaTime;
			
			if(rotateTimer > rotateTime) {
				FinishRotation();
			}
		}
	}
	
	private void SetCurrentHeroScreenName()
	{
		//Tell this to the screen
		screenSelectHeroEvent.getItem("hero").Value.String = stands[currentStand].hero.name;
		FacadeManager.Instance.publicDispatchEvent( screenSelectHeroEvent );		
	}
	
	private void ClearHeroScreenName()
	{
		screenSelectHeroEvent.getItem("hero").Value.String = string.Empty;
		FacadeManager.Instance.publicDispatchEvent( screenSelectHeroEvent );
	}
	
	private void FinishRotation() {
		int changeIndex = 0;
		pivot.transform.rotation = endRotation;
		
		//Move calculations
		switch(direction) {
			case Direction.Next:
				// With currentStand 2, changeIndex is 4 and currentStand becomes 1; stand 4 sits
				// two places behind the new centre, where PrevPrev belongs, and turns -55 degrees
				// on its own axis.
				changeIndex = (currentStand + 2) % numStands;
				stands[changeIndex].standObject.transform.rotation *= Quaternion.Euler(0, -55.0f, 0);
				
				currentStand = ((currentStand + numStands - 1) % numStands);
				
				//Send event to load a new one based on the currentHero here
				stands[changeIndex].hero = heroToChangeTo;
				
				break;
			
			case Direction.Previous:
				// Adding numStands keeps the modulo positive: with currentStand 2, changeIndex is
				// 0 and currentStand becomes 3, so stand 0 is two places ahead, where NextNext
				// belongs.
				changeIndex = (currentStand + numStands - 2) % numStands;
				stands[changeIndex].standObject.transform.rotation *= Quaternion.Euler(0, 55.0f, 0);
				
				currentStand = ((currentStand + 1) % numStands);
				
				//Send event to load a new one based on the currentHero here
				stands[changeIndex].hero = heroToChangeTo;

				break;
		}
		
		//Generate the event and send it
		stands[changeIndex].changeHeroEvent.getItem("hero").Value.String = stands[changeIndex].hero.name;
		FacadeManager.Instance.publicDispatchEvent(stands[changeIndex].changeHeroEvent);
		
		//Update the data manager, for submitting, and for other screens
		FacadeManager.dataFacade.getItem("persistantDataFacade.playerDataFacade.currentHero").Value.String = Current.name;
		FacadeManager.dataFacade.getItem("persistantDataFacade.playerDataFacade.currentSkeleton").Value.String = stands[currentStand].skelId;
		
		SetCurrentHeroScreenName();
		
		if(FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.IsPlayerDoingTutorial)
		{
			FacadeManager.Instance.publicDispatchEvent("HeroFactory.charSelTutorial2");
		}
		
		rotating = false;
	}
	
	public Hero NextNext {
		// Adding numHeroes before the modulo avoids a negative index: with 3 heroes and
		// currentHero 0 this gives (0 + 3 - 2) % 3 = 1; rings shorter than five repeat heroes
		// across stands.
		get { return heroList[(currentHero + numHeroes - 2) % numHeroes]; }
	}
	
	public Hero Next {
		get { return heroList[(currentHero + numHeroes - 1) % numHeroes]; }
	}
	
	public Hero Current {
		get { return heroList[currentHero]; }
	}
	
	
	public Hero Prev {
		get { return heroList[(currentHero + 1) % numHeroes]; }
	}

	public Hero PrevPrev {
		get { return heroList[(currentHero + 2) % numHeroes]; }
	}
	
	public void SkipToNext() {
		// A turn already running ignores further input, so the stand and hero indices change once
		// per finished turn.
		if(rotating) return;
		
		ClearHeroScreenName();
		
		currentHero = (currentHero + 1) % numHeroes;
		
		// Read after currentHero moves, so it names the hero two places ahead of the new current
		// one, which FinishRotation puts on the reloaded stand.
		heroToChangeTo = PrevPrev;
		
		rotating = true;
		rotateTimer = 0.0f;
		
		startRotation = pivot.transform.rotation;
		endRotation = startRotation * Quaternion.Euler(0, dAngle, 0);
		
		direction = Direction.Next;
	}
	
	public void SkipToPrevious() {
		if(rotating) return;
		
		ClearHeroScreenName();
		
		currentHero = (currentHero + numHeroes - 1) % numHeroes;
		
		heroToChangeTo = NextNext;
		
		rotating = true;
		rotateTimer = 0.0f;
		
		startRotation = pivot.transform.rotation;
		endRotation = startRotation * Quaternion.Euler(0, -dAngle, 0);
		
		direction = Direction.Previous;
	}
	
	public void setArea(GameItem_HeroFactoryArea _area)	{
		area = _area;
	}
	
	public void setPlayer(GameObject player)	{
		
	}
	
	public void activeUpdate()	{
		if( !carouselEnabled )
			return;
	}
	
	public void activate()	{
		carouselEnabled = true;
		
		//Reparent the new player onto the currently showing skeleton
		ParentSkeletonToStand(currentStand);
		treeItemReference.dispatchEvent("HeroFactory.showHeroSelect");
		
		// Clears the area's player while the carousel is in control; deactivate gives it the
		// current skeleton again.
		area.setPlayer(null);
		
		ResetState();
		
		SetCurrentHeroScreenName();
	}
	
	public void deactivate()	{
		//Swap the player back onto another spawn point
		area.setPlayer(stands[currentStand].skeleton);
		
		SpringFollowCamera springCamera = Camera.mainCamera.gameObject.GetComponentInChildren(typeof(SpringFollowCamera)) as SpringFollowCamera;
		// The camera follows the skeleton now on the middle stand, which may be a different hero
		// from the one that entered.
		springCamera.SetTarget( stands[currentStand].skeleton.transform );
		
		carouselEnabled = false;
		
		ResetState();
	}
	
	void ResetState()	{
		// Clears held axis input so a press carried over from the previous mode does not act at
		// once.
		Input.ResetInputAxes();	
	}
	
	public void onTriggerEnter(GameObject  objectCollidedWith)	{
		// The entry bar is shown only while the area's trigger is not active, and the colliding
		// object is kept for the carousel button.
		if( area.triggerActive )
			return;
		
		playerObject = objectCollidedWith;
		
		FacadeManager.Instance.dispatchEvent("HeroFactory.showCaroselScreenEntryBar");	
	}
	
	public void onTriggerExit()	{
		// Only leaves when the area is active and holds a player, then clears both and deactivates
		// the area.
		if( !area.triggerActive || area.player == null)
			return;
		
		FacadeManager.Instance.dispatchEvent("HeroFactory.hideCaroselScreenEntryBar");	
		
		area.triggerActive = false;
		
		area.setPlayer(null);
		area.deactivate();
	}
	
	public override void receiveEvent(TreeItem treeItem) {
		string evt = treeItem.getItem("event").Value.String;
		
		switch(evt) {
			case "disableCarousel":
				carouselEnabled = false;
				ResetState();
				break;
			
			case "enableCarousel":
				carouselEnabled = true;
                ResetState();
				break;
			
			case "skipToNext":
				SkipToNext();
				break;
			
			case "skipToPrev":
				SkipToPrevious();
				break;
			
			case "caroselScreenBtn":				
				//Check to see if the player has been set up yet
				if (area.setPlayer(playerObject))
				{
					area.activate();
				}
				
				break;
		}
	}
}
