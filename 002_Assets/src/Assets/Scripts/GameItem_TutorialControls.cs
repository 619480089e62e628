using UnityEngine;

public class GameItem_TutorialControls : GameItem
{
	private const int spidersToKill = 6;//this needs to match an entry designer script else code will hang waiting for event compaletion
	/**
	 * Tutorial hud script, checks the status of various objects in the tutorial level to see if the player has dones all the tutorial tasks.
	 * Once everything is done it dispatches a done event, so the tutorial system controller can move the player on to the next task
	 */

	private PlayerDataFacade pdf;
	
	public GameObject[] 	gooTanks;				//gooTanks that player needs to shoot
	public GameObject[] 	pickUplocations;		//prefab names of the items that will be spawned in the level in specific locations to encourage players to follow a specific path.
	public GameObject meleeGooTank = null; 			//the tank to blow-up with the player's melee attack	
	
	private Targetable[] 	gooTankTargetableScripts; 
	private Targetable		meleeGooTankTarget;

	//to keep track of if/when each item is collected
	private GameObject[]	pickUpInstances;		
	
	//variables to keep track of progress through the level tasks
	private bool 	isInitialised 	= false;		//set to true when everything is spawned correctly in init(...)
	private bool 	isTutorial 		= false;
	private bool 	isGooTanksDone	= false;		//set to true when the player has shot the goo tanks
	private bool 	meleeGooTankDone = false;		//set to true when the player has blown-up the melee goo tank
	private int 	maxNumPickups  	= 0;			//how many pickup instances were spawned at init(...)
	private bool 	pickupsDone		= false;		//set to true when player has collected at least one pickup
	private bool 	allPickupsDone	= false;		//set to true when player has collected all the pickups
	//the spider kills are checked here directly rather than relying on events
	private int initialSpiders = 0; 	//initial number of spiders the player has killed;
	private bool spidersKilled = false; //set to true when the required number of spiders have been killed during tut level
	
	
	/**
	 * Loads the gui, finds the various pickups using find... and destroys those which shouldn't be there
	 * sets the progress flags to their initial values of false
	 * calls methods to enable/disable certain features as neccessary
	 */
	public override void init(TreeItem treeItemReference)
	{
		base.init(treeItemReference);
		
		pdf = FacadeManager.dataFacade.persistantDataFacade.playerDataFacade;
		this.isTutorial = pdf.IsPlayerDoingTutorial;//active for tutorial level only
		
		bool tutorialAlreadyRun = false;
		//This level has been run before, so the tutorial is no longer active
		if(isTutorial && FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.getItem("hasUpgradedTutorialGun").Value.Bool)
		{
			FacadeManager.gameSceneFacade.gameStatsFacade.Checkpoint = "Before Wall";
			tutorialAlreadyRun = true;
			this.isTutorial = false;
		}
		
		// On this path gooTankTargetableScripts and pickUpInstances stay null. Update and
		// receiveEvent only use them while isTutorial is true, and it is false here.
		if(tutorialAlreadyRun)
		{
			//DESTROY UNECESSARY ITEMS
			GameObject spiders = GameObject.Find("Spiders");
			if(spiders == null)
			{
				if(Debug.isDebugBuild) Debug.LogError("Spiders not found!!");
			}
			else
			{
				Transform spiderArea1 = spiders.transform.FindChild("AREA1");
				Transform spiderArea3 = spiders.transform.FindChild("AREA3");
				if(spiderArea1 == null || spiderArea3 == null)
				{
					if(spiderArea1 == null && Debug.isDebugBuild) Debug.LogError("Cannot find spider area 1");
					if(spiderArea3 == null && Debug.isDebugBuild) Debug.LogError("Cannot find spider area 3");
				}
				else
				{
					//destroy the spiders areas 1 and 3
					GameObject.Destroy(spiderArea1.gameObject);
					GameObject.Destroy(spiderArea3.gameObject);
				}
			}
			
			GameObject henchmen = GameObject.Find("Henchmen");
			
			if(henchmen == null)
			{
				if(Debug.isDebugBuild) Debug.LogError("Henchmen not found!!");
			}
			else
			{
				Transform henchArea1 = henchmen.transform.FindChild("Area 1");
				Transform henchArea2 = henchmen.transform.FindChild("Area 2");
				if(henchArea1 == null || henchArea2 == null)
				{
					if(Debug.isDebugBuild) Debug.LogError("Cannot find henchmen areas 1 and 2");
				}
				else
				{
					//destroy the henchies areas 1 and 2
					GameObject.Destroy(henchArea1.gameObject);
					GameObject.Destroy(henchArea2.gameObject);
				}
			}
		
			// destroy the path pickups
			Transform pathPickups = transform.FindChild("Path Pickups");
			// Needs a child named "Path Pickups", or the foreach throws.
			foreach (Transform child in pathPickups)
			{
				GameObject.Destroy(child.gameObject);
			}
		}
		else
		{
			//enable/disable the gooTanks depending on if this is the tutorial level or not
			this.gooTankTargetableScripts = new Targetable[gooTanks.Length];
			for(int i=0; i<gooTanks.Length; i++)
			{
				this.gooTankTargetableScripts[i] = (Targetable)(gooTanks[i].GetComponent(typeof(Targetable)));
				// In the tutorial the tanks stay untargetable until the "enableGooTanks" event.
				// Otherwise they can be hit at once.
				this.gooTankTargetableScripts[i].isActiveTarget = !this.isTutorial;
			}
	
			//enable/disable the meleeGooTank in tut level
			this.meleeGooTankTarget = (Targetable)(meleeGooTank.GetComponent(typeof(Targetable)));
			this.meleeGooTankTarget.isActiveTarget = !this.isTutorial;
	
			//spawn pickups at the specified locations (for tutorial level) or in random locations (for all other levels)
			//and then delete the place holders used in the editor
			this.pickUpInstances = new GameObject[this.pickUplocations.Length];
			for(int i=0; i< this.pickUplocations.Length; i++)
			{
				// Piece names cycle through legoPiece1 to legoPiece5, e.g. index 7 gives
				// legoPiece3.
				this.pickUpInstances[i] = FacadeManager.dataFacade.pickupsFacade.spawnPickup("legoPiece"+(i%5+1), this.pickUplocations[i].transform.position);
				// The placeholder's position is read before it is destroyed.
				GameObject.Destroy(this.pickUplocations[i]);
			}
			
			//spawn the pickups that make up the path the player should follow
			//we don't keep a reference to these, as they are for show there is currently no way to know when they are all collected
			Transform pickupPath = transform.FindChild("Path Pickups");
			int pickupPathCount = 0;
			foreach(Transform child in pickupPath)
			{
				FacadeManager.dataFacade.pickupsFacade.spawnPickup("legoPiece"+(pickupPathCount%5+1), child.position);
				GameObject.Destroy(child.gameObject);
				pickupPathCount++;
			}
		}
		
		//set the private switches (will need to be more safe once the tut has multiple levels)
		this.isInitialised = true;
		// Clearing started lets Start run its progress reset again after each init.
		this.started = false;
		
		//only care about the initialSpiders for the tut level
		if(isTutorial)
		{
			// Baseline count, so only spiders killed during this run count towards spidersToKill.
			initialSpiders = 	FacadeManager.dataFacade.persistantDataFacade.missionDataFacade.CurrentMissionStats["spidersKilled"].Value.Int;
		}
		
		//force the spidersKilled var to true if it's not the tut level, so the completion messages don't appear for spiders
		this.spidersKilled = !this.isTutorial;
	}

	private bool started = false;
	
	public void Start()
	{
		if(!started)
		{
			if(this.isTutorial)
			{
				// enable vilian storage
				FacadeManager.Instance.publicDispatchEvent("HeroFactory.introVillianStorageEntry");
			}
			
			//init progress variables
			this.maxNumPickups = pickUplocations.Length;
			this.pickupsDone = false;
			this.allPickupsDone = false;
			this.isGooTanksDone = false;
			this.meleeGooTankDone = false;
			
			this.started = true; //prevents this being called twice
		}
	}
	
	/******************
	 *checks if items have been destroyed
	 */
	private int numPickupsCollected()
	{
		int	count = 0;
		for(int	i=0; i<this.pickUpInstances.Length; i++)
		{
			// A collected pickup shows up as a destroyed instance, which Unity compares equal to
			// null.
			if(this.pickUpInstances[i] == null)
			{
				count ++;
			}
		}
		return count;
	}
	
	private int numGooTanksShot()
	{
		int	count = 0;
		for(int	i=0; i<gooTanks.Length; i++)
		{
			if(this.gooTanks[i] == null)
			{
				count ++;
			}
		}
		return count;
	}
	
	private void  setEnableGooTanks(bool enable)
	{
		for(int i=0; i<gooTankTargetableScripts.Length; i++)
		{			
			this.gooTankTargetableScripts[i].isActiveTarget = enable;			
		}
	}
	
	public void Update()
	{
		if(this.isInitialised && this.isTutorial)
		{			
			//handles the check for pickups collected doesn't do anything if allPickupsDone is true
			if(!this.allPickupsDone)
			{
				//see if we have collected all the pickups
				int pickupNum = this.numPickupsCollected();
				
				if(!this.pickupsDone && pickupNum>0)
				{
					//fire the "one item done event" to show a one time hint
					FacadeManager.Instance.publicDispatchEvent("Level1_1.Tutorial_OnePickup_Done");
					//dont do anything until we have collected all the pickups
					this.pickupsDone = true;
				}
				// With no pickup locations this fires on the first Update, because 0 equals 0.
				if(pickupNum == this.maxNumPickups)
				{
					FacadeManager.Instance.publicDispatchEvent("Level1_1.Tutorial_AllPickups_Done");
					this.allPickupsDone = true;				
				}
			}
			
			//handles the check for goo tanks shot, doesn't do anything if isGooTanksDone is true
			if(!this.isGooTanksDone)
			{	
				//see if the goo tanks have been shot
				int numGooTanksShot = this.numGooTanksShot();
				// Destroying any single tank completes the task, not all of them.
				if(numGooTanksShot > 0)
				{
					FacadeManager.Instance.publicDispatchEvent("Level1_1.Tutorial_GooTanksDone");
					this.isGooTanksDone = true;
				}
			}
			
			//handles the check for melee tank blown-up, doesn't do anything if meleeGooTankDone is true
			if (!this.meleeGooTankDone)
			{
				//see if the melee goo tank has been shot
				if(this.meleeGooTank == null)
				{
					FacadeManager.Instance.publicDispatchEvent("Level1_1.Tutorial_MeleeGooTankDone");
					this.meleeGooTankDone = true;
				}
			}
			
			// see if we have killed the required number of spiders
			if (!this.spidersKilled)
			{
				// E.g. a baseline of 10 and a current stat of 16 gives 6, which meets
				// spidersToKill.
				int numSpiders = FacadeManager.dataFacade.persistantDataFacade.missionDataFacade.CurrentMissionStats["spidersKilled"].Value.Int - this.initialSpiders;
				if(numSpiders >= GameItem_TutorialControls.spidersToKill)
				{
					this.spidersKilled = true;
				}
			}
		}
	}

	/*******************
	 * event handler called from tutorial system controller sm
	 */
	public override void receiveEvent(TreeItem treeItem)
	{
		// Outside the tutorial the tank scripts may not exist, so events are ignored.
		if(!this.isTutorial) return;
			
		switch( treeItem.getItem("event").Value.String )
		{
			case "enableGooTanks":
				if(Debug.isDebugBuild) Debug.Log("Enabling Goo Tanks!");
				setEnableGooTanks(true);
			break;					
		}
	}
	
	public void OnSceneEvent(GameSceneEvent gameSceneEvent)
	{
		if(!this.isTutorial) return;
		
		switch (gameSceneEvent.eventType)
		{
			//used to enable the melee goo tank when the player first interacts with it
			case "meleeGooTank":
				// The melee tank can only be hit after the player reaches it.
				this.meleeGooTankTarget.isActiveTarget = true;
				FacadeManager.Instance.publicDispatchEvent("Level1_1.Tutorial_ActivateMeleeGooTank");
			break;
			
			case "jumpHelp":
				FacadeManager.Instance.publicDispatchEvent("Level1_1.Tutorial_JumpHelp");
				break;
			
			case "specialItemHelp":
				FacadeManager.Instance.publicDispatchEvent("Level1_1.Tutorial_SpecialItemHelp");
			break;
		}
	}
}
