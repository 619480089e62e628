/*
 * Attaches equipment models to the connector objects of a player skeleton, driven by avatar data
 * held in the FacadeManager tree. The constructor calls init, which loads the avatar for the
 * skeleton's current hero and rescales the skeleton. Once a head lookup resolves to a loaded
 * GameObject, init clears every connector and replays each stored "CON_" entry through
 * changeHeroItem, using one shared event tree item as the message. changeHeroItem resolves the
 * item through a "lookUp." path, replaces whatever hangs under the connector, creates and parents
 * the instance, registers weapons on the skeleton and writes the choice back into the avatar.
 * update retries init until the body is loaded, and SetEnableUnderwaterFans swaps the fan items in
 * or out while hiding or showing the backpack.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[AddComponentMenu("Items/Player Skeleton Armour")]
public class GameItem_PlayerSkeletonArmour{
	/// <summary>
	/// Source of the connector list, scale, currentHero and kS, and also passed to bearArms as the
	/// IArmsBearer that receives weapon data.
	/// </summary>
	private GameItem_PlayerSkeleton skeleton;
	
	/// <summary>
	/// Loaded in init from the avatar data facade using the skeleton's currentHero. The
	/// string-based changeHeroItem overload registers its items on it.
	/// </summary>
	public Avatar avatar;
	
	/// <summary>
	/// init runs at once, so the skeleton must already have its name, currentHero, connectors and
	/// scale in place.
	/// </summary>
	public GameItem_PlayerSkeletonArmour(GameItem_PlayerSkeleton skeleton){
		this.skeleton = skeleton;
		this.init();
	}
	
	/// <summary>
	/// Stays false until the head lookup finds a non-null GameObject. While it is false, update
	/// calls init again.
	/// </summary>
	private bool isLegoLoaded;
	
	// Default values for hero items
	private static Vector3 DEFAULT_HERO_ITEM_SCALE = new Vector3(1f, 1f, 1f);

	public void init(){
		// The suffix comes from the skeleton's name after the first underscore, so "Player_2"
		// gives "events.HeroManager.heroItemChange2". A name without '_' makes the index throw.
		string connectionNamePassPath = "events.HeroManager.heroItemChange" + skeleton.gameObject.name.Split('_')[1];
		this.avatar = (Avatar) FacadeManager.dataFacade.getItem("persistantDataFacade.playerDataFacade.avatarDataFacade."+this.skeleton.currentHero);
		
		// This one tree item is reused as the message for every connector. Its fields are
		// overwritten on each loop pass before changeHeroItem reads them.
		TreeItem modifierItem = FacadeManager.Instance.getItem(connectionNamePassPath);
		
		// Set up values of hero items
		this.avatar.doBubbleSort = false;
		// Called on every init attempt. This is harmless because setSkeletonSize scales relative
		// to the stored currentScale.
		setSkeletonSize(avatar.Size);
		
		//Cache out this check to see if we managed to load a body. if not try again
		string legGoId = FacadeManager.Instance.getItem("lookUp.head_01").Value.String;
		// The lookup is two steps: "lookUp.head_01" holds a path string, and that path is then
		// resolved to the item whose GameObject is checked.
		TreeItem legGo = FacadeManager.Instance.getItem(legGoId);
		isLegoLoaded = (legGo.Value.GameObject != null);
		
		
		// Returning here leaves the connectors untouched and doBubbleSort false until a later init
		// succeeds.
		if(!isLegoLoaded){
			return;
		}
		
		// All connectors are emptied first, so a slot whose avatar entry is empty ends up bare
		// rather than keeping an old model.
		this.removeAllHeroItems(this.skeleton.connectors);
		
		
		// Only entries whose id starts with "CON_" and whose heroItemId is non-empty are applied.
		// The id doubles as the connector name.
		foreach(TreeItem avatarItem in avatar.items){
			// Skip non CON_ items
			if(!avatarItem.getId().StartsWith("CON_")) continue;;
			
			string heroItemLookUpRef = avatarItem.getItem("heroItemId").Value.String;
			if(heroItemLookUpRef == null || heroItemLookUpRef.Length == 0) continue;
			
			modifierItem.getItem("connectorName").Value.String = avatarItem.getId();
			modifierItem.getItem("rotationEuler").Value.String = avatarItem.getItem("rotationEuler").Value.String;
			modifierItem.getItem("colorSlot").Value.String = avatarItem.getItem("colorSlot").Value.String;
			modifierItem.getItem("avatar").Value.String = avatar.getId();
			modifierItem.getItem("heroItemLookUp").Value.String = heroItemLookUpRef;
			// The shared item now carries this connector's data. changeHeroItem may overwrite it
			// again for a CON_10 backpack, but the next pass resets every field.
			this.changeHeroItem(modifierItem);//skeleton send trigger
		}
		avatar.doBubbleSort = true;
		// Passing false removes both fan items and turns the backpack renderers on, which is the
		// out-of-water state.
		SetEnableUnderwaterFans(false);
	}
	
	/// <summary>
	/// Repeats passes over all connectors until a whole pass finds no child left. The inner loop
	/// always takes child 0 while j counts up and childCount shrinks, so one pass can leave some
	/// behind. With 3 children, j=0 and j=1 each remove one, j=2 fails the test with 1 left, the
	/// next pass removes it, and a third pass finds none and ends.
	/// </summary>
	public void removeAllHeroItems(List<GameObject> connectorObjects){
		bool allItemsCleared = false;
		
		while(!allItemsCleared){
			allItemsCleared = true;
		
			for(int i=0;i<connectorObjects.Count;i++){
				GameObject rootObject = connectorObjects[i];
				if(rootObject == null) continue;
		
				for(int j=0;j<rootObject.transform.childCount; j++){
        
					if(rootObject == null) continue;
        
					Transform child = rootObject.transform.GetChild(0);
					// Unparenting drops childCount at once, before the object is destroyed.
					child.parent = null;//decouple
					
					allItemsCleared = false;
					if(child.gameObject != null){
						
						GameObject.DestroyImmediate(child.gameObject);
					}
					
				
				}
			}
		}
	}
	
	/// <summary>
	/// Dividing the current localScale by currentScale recovers the base scale, which is then
	/// multiplied by the new size. With localScale 2, currentScale 1 and size 1.5, the result is 3.
	/// currentScale must be non-zero.
	/// </summary>
	public void setSkeletonSize(float size){
		float newScale = (size*(this.skeleton.transform.localScale.x/this.skeleton.currentScale));
		this.skeleton.gameObject.transform.localScale = new Vector3(newScale, newScale, newScale);
		this.skeleton.currentScale = size;
		
	}
	
	
	// Update is called once per frame
	public void update(){
		// Polled retry of init while the body model has not loaded.
		if(!isLegoLoaded){
			this.init();
		}
	}
	
	/// <summary>
	/// Copies world position and rotation but local scale, so the scales only match when both
	/// parents are unscaled.
	/// </summary>
	protected void setGameObjectToPosRotScale(GameObject gameObjectToSet, GameObject gameObjectToCopy) {
		gameObjectToSet.transform.position = gameObjectToCopy.transform.position;
		gameObjectToSet.transform.rotation = gameObjectToCopy.transform.rotation;
		gameObjectToSet.transform.localScale = gameObjectToCopy.transform.localScale;
	}
	
	/// <summary>
	/// Two-step indirection: "lookUp." plus the item's string gives a tree path whose value is the
	/// real item path. Only a missing first step is reported and returns null; the second result is
	/// returned as found.
	/// </summary>
	public static TreeItem lookupHeroItem(TreeItem heroItemLookUp){
		string lookUpPath = "lookUp."+heroItemLookUp.Value.String;
		TreeItem lookUpItem = FacadeManager.Instance.getItem(lookUpPath);
		
		if(lookUpItem == null){
			if(Debug.isDebugBuild) Debug.LogWarning("Could not find "+lookUpPath);
			return null;
		}
		
		string itemPath = lookUpItem.Value.String;
		return FacadeManager.Instance.getItem(itemPath);
	}
	
	/// <summary>
	/// Expects "x,y,z" such as "0,90,0". Fewer than three parts or non-numeric text throws.
	/// Single.Parse follows the current culture's number format.
	/// </summary>
	public static Vector3 getRotationFromEulerItem(TreeItem rotationEuler){
		string[] rotation = rotationEuler.Value.String.Split(',');
		return new Vector3(Single.Parse(rotation[0]),  Single.Parse(rotation[1]),  Single.Parse(rotation[2]));
	}
	
	/// <summary>
	/// If the hero item facade has no entry for the id, the tree item's GameObject is cloned and
	/// tinted when colorString is non-empty. Otherwise the HeroItem builds the model itself.
	/// </summary>
	public static GameObject createHeroItem(KickStart kS, TreeItem heroItem, string colorString){
		GameObject newHeroItem = null;
		HeroItem item = FacadeManager.dataFacade.heroItemFacade[heroItem.getId()];
		if(item == null){
			newHeroItem = (GameObject) GameObject.Instantiate(heroItem.Value.GameObject);
			if(colorString.Length != 0){
				Color color = HeroItemComponent.getColorFromString(colorString);
				HeroItemComponent.applyColor(newHeroItem, color);
			}
		}
		else{
			newHeroItem = item.getHeroItemGameObject(colorString);
		}
		return newHeroItem;
	}
	
	/// <summary>
	/// Maps connectors to weapon slots: CON_05 is melee with its "TrailPoint" child, CON_09 is
	/// ranged with its "MuzzleEnd" child, and CON_13 and CON_16 are the feet. Any other connector
	/// leaves the bearer unchanged.
	/// </summary>
	public static void bearArms(IArmsBearer armsBearer, string weaponId, GameObject newHeroItem, string connectorName){
		switch (connectorName) {
			case "CON_05":
				armsBearer.shortRangedHeroItem = FacadeManager.dataFacade.heroItemFacade[weaponId];
				Transform melee = newHeroItem.transform.FindChild("TrailPoint");
				armsBearer.shortRangedMeleeTrail = melee == null ? null : melee.gameObject;
				break;
			case "CON_09":
				armsBearer.longRangedHeroItem = FacadeManager.dataFacade.heroItemFacade[weaponId];
				Transform gun = newHeroItem.transform.FindChild("MuzzleEnd");
				armsBearer.longRangedMuzzleFlash = gun == null ? null : gun.gameObject;
				break;
			case "CON_13":
				armsBearer.leftFootHeroItem = FacadeManager.dataFacade.heroItemFacade[weaponId];
				break;
			case "CON_16":
				armsBearer.rightFootHeroItem = FacadeManager.dataFacade.heroItemFacade[weaponId];
				break;
		
		}
	}
	
	/// <summary>
	/// Recursive, so every descendant of the item takes the connector's layer.
	/// </summary>
	private static void setLayer(GameObject obj, int layer)
    {
        obj.layer = layer;

        foreach (Transform child in obj.transform)
            setLayer(child.gameObject, layer);
    }
	
	public static void connectHeroItemToConnector(GameObject heroItem, 
													 GameObject connector, 
														Vector3 eulerRotation){
		connectHeroItemToConnector(heroItem, connector, eulerRotation, Vector3.zero);
	}
	
	/// <summary>
	/// Position is set before parenting so the item starts at the connector. Scale is then reset to
	/// one in the connector's space, and the offset is added after parenting, so it is measured
	/// along the connector's own axes.
	/// </summary>
	public static void connectHeroItemToConnector(GameObject heroItem, 
													 GameObject connector, 
														Vector3 eulerRotation, Vector3 offset){
		heroItem.transform.position = connector.transform.position;
		heroItem.transform.parent = connector.transform;
		heroItem.transform.localScale = DEFAULT_HERO_ITEM_SCALE;
		
		//Adjustments
		heroItem.transform.localEulerAngles = eulerRotation;
		setLayer(heroItem, connector.layer);
		heroItem.transform.localPosition += offset;
    }
	
	
	/// <summary>
	/// Returns the first connector with a matching name, or null if none matches. Null entries in
	/// the list are skipped.
	/// </summary>
	public GameObject GetConnector(string connectorName) {
        GameObject connectorObj = null;

        foreach (GameObject obj in skeleton.connectors) {
            if (obj != null && connectorName == obj.name) {
                connectorObj = obj;
                break;
            }
        }

        return connectorObj;
    }

	/// <summary>
	/// The tree item must carry connectorName, heroItemLookUp, rotationEuler, colorSlot (read as an
	/// int) and avatar.
	/// </summary>
	public void changeHeroItem(TreeItem changeInfoTreeItem){
		string connectionSlot = changeInfoTreeItem.getItem("connectorName").Value.String;
		TreeItem heroItem = lookupHeroItem(changeInfoTreeItem.getItem("heroItemLookUp"));
		
		GameObject connectorObj = GetConnector(connectionSlot);
		
		// Nothing is removed when either lookup fails, so the connector keeps its current item.
		if(connectorObj == null || heroItem == null){
			if(Debug.isDebugBuild) Debug.LogWarning("Unable to attach ["+(heroItem == null ? null : heroItem.getId())+"] to connector ["+connectorObj+"]!");
			return;
		}
		
		// Iterates backwards so that removing children does not shift the indices still to be
		// visited.
		for (int i = connectorObj.transform.GetChildCount() - 1; i >= 0; i--) {
            skeleton.kS.destroyObject(connectorObj.transform.GetChild(i).gameObject);
        }
		
		// Get info from tree item
		Vector3 rotationEuler = getRotationFromEulerItem(changeInfoTreeItem.getItem("rotationEuler"));
		// A negative slot means no tint: colorString stays empty and createHeroItem skips
		// colouring.
		int colorSlot = changeInfoTreeItem.getItem("colorSlot").Value.Int;
		string avatarID = changeInfoTreeItem.getItem("avatar").Value.String;
		string colorString = string.Empty;
		
		
		//Get our lovely avatar
		PlayerDataFacade df = FacadeManager.dataFacade.getItem("persistantDataFacade.playerDataFacade") as PlayerDataFacade;
		// The avatar is resolved by the id in the message, so it can differ from this.avatar.
		Avatar a = df[avatarID];
		
		if(colorSlot >= 0){
            colorString = a.Palette.getColorString(colorSlot);
        }
		
		GameObject newHeroItem = createHeroItem(skeleton.kS, heroItem, colorString);
		
		if(newHeroItem != null){
			a.setConnectedHeroItem(connectionSlot, newHeroItem);
			
			bearArms(this.skeleton, heroItem.getId(), newHeroItem, connectionSlot);
			
			HeroItem heroItemFromFacade = FacadeManager.dataFacade.heroItemFacade[heroItem.getId()];
			TreeItem offsetTreeItem = heroItemFromFacade == null ? null : heroItemFromFacade.component.getItem("offset");
			Vector3 offsetVector3;
			if(offsetTreeItem == null) offsetVector3 = Vector3.zero;
			else offsetVector3 = offsetTreeItem.Value.Vector3;
			
			connectHeroItemToConnector(newHeroItem, connectorObj, rotationEuler, offsetVector3);
			
			
			string conName = connectorObj.name;
			// Writing the choice back into the avatar's connector entry lets the next init replay
			// the same item, rotation and colour.
			a.getItem(conName+".heroItemId").Value.String = heroItem.getId();
			a.getItem(conName+".rotationEuler").Value.String = changeInfoTreeItem.getItem("rotationEuler").Value.String;
			a.getItem(conName+".colorSlot").Value.Int = colorSlot;
			
			//Add a backpack on if we just added a back pack fan
			if(connectionSlot == "CON_10"){
				string connectionNamePassPath = "events.HeroManager.heroItemChange" + skeleton.gameObject.name.Split('_')[1];
				TreeItem backPackModTreeItem = FacadeManager.Instance.getItem(connectionNamePassPath);
				backPackModTreeItem.getItem("connectorName").Value.String = "CON_17";
				backPackModTreeItem.getItem("rotationEuler").Value.String = "0,0,0";
				backPackModTreeItem.getItem("colorSlot").Value.Int = colorSlot;
				backPackModTreeItem.getItem("heroItemLookUp").Value.String = "backPack";
				backPackModTreeItem.getItem("avatar").Value.String = avatarID;
				this.changeHeroItem(backPackModTreeItem);
			}
			
		}
		
	}
	
	/// <summary>
	/// Unlike the tree-item overload, this writes nothing into the avatar's connector entries, so
	/// init does not replay the item. It also requires the connector and item to exist.
	/// </summary>
	public void changeHeroItem(string connectorName, TreeItem heroItemId, TreeItem rotationEuler, string colorString){
	
		TreeItem heroItem = lookupHeroItem(heroItemId);
		GameObject connectorObj = GetConnector(connectorName);
		Vector3 rotation = getRotationFromEulerItem(rotationEuler);
		
		// Remove any items that are currently connected to this slot
		for (int i = connectorObj.transform.GetChildCount() - 1; i >= 0; i--) {
            skeleton.kS.destroyObject(connectorObj.transform.GetChild(i).gameObject);
        }
		
		GameObject newHeroItem = createHeroItem(skeleton.kS, heroItem, colorString);
		
		if(newHeroItem != null){
			avatar.setConnectedHeroItem(connectorName, newHeroItem);
			
			bearArms(this.skeleton, heroItem.getId(), newHeroItem, connectorName);
			
			HeroItem heroItemFromFacade = FacadeManager.dataFacade.heroItemFacade[heroItem.getId()];
			TreeItem offsetTreeItem = heroItemFromFacade == null ? null : heroItemFromFacade.component.getItem("offset");
			Vector3 offsetVector3;
			if(offsetTreeItem == null) offsetVector3 = Vector3.zero;
			else offsetVector3 = offsetTreeItem.Value.Vector3;
			
			connectHeroItemToConnector(newHeroItem, connectorObj, rotation, offsetVector3);
		}
	}
	
	/// <summary>
	/// Empties one connector without touching the avatar data. The connector must exist.
	/// </summary>
	public void removeHeroItem(string connectorName){
		GameObject connectorObj = GetConnector(connectorName);
		
		// Remove any items that are currently connected to this slot
		for (int i = connectorObj.transform.GetChildCount() - 1; i >= 0; i--) {
            skeleton.kS.destroyObject(connectorObj.transform.GetChild(i).gameObject);
        }
	}

    /// <summary>
    /// Fans always use white. Enabling attaches both fans from their lookup entries, and disabling
    /// empties their connectors. The CON_17 renderers are set to the opposite state.
    /// </summary>
    public void SetEnableUnderwaterFans(bool enable) {
        if (Debug.isDebugBuild) Debug.Log(skeleton.name + " SetEnableUnderwaterFans: " + enable);

        string colorString = "255,255,255";

        // Each fan's settings are found through a lookup entry that holds the path to its
        // connection item.
        TreeItem rightFan = FacadeManager.Instance.getItem(FacadeManager.Instance.getItem("lookUp.rightFanConnection").Value.String);
        TreeItem leftFan = FacadeManager.Instance.getItem(FacadeManager.Instance.getItem("lookUp.leftFanConnection").Value.String);

        if (enable) {
            changeHeroItem(
                rightFan.getItem("connectorName").Value.String,
                rightFan.getItem("heroItemLookUp"),
                rightFan.getItem("rotationEuler"),
                colorString);

            changeHeroItem(
                leftFan.getItem("connectorName").Value.String,
                leftFan.getItem("heroItemLookUp"),
                leftFan.getItem("rotationEuler"),
                colorString);
        }
        else {
            removeHeroItem(rightFan.getItem("connectorName").Value.String);
            removeHeroItem(leftFan.getItem("connectorName").Value.String);
        }

        // Toggle backpack/jetpack
        Transform backpackTransform = GetConnector("CON_17").transform;

        // Enable when NOT underwater
        foreach (Transform t in backpackTransform) {
            t.renderer.enabled = !enable;
        }
    }
}
