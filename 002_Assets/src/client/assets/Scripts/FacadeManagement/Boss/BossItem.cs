using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// BossItems are how the FacadeManager requests a boss item, the Boss item will populate All of
/// the relevant information for a Boss Enemy Archetype. This information is needed to construct
/// a Boss, this includes "Armour" (the materials, connectors, and scales for the boss) as well as
/// the enemy archetype (scripts, meshes and behaviours)
/// </summary>
public class BossItem
{
    private IEnumerable<TreeItem> claddingInfo;
    private ColorPaletteFacade colourPalette;

    private TreeItem skeletonTreeItem;
    private TreeItem sizeTreeItem;
    private EBossType bossItemType;

	/// <summary>
	/// Constructs the BOSS item from a tree item, the skeleton, armour and color palette are pulled from the TreeItem object here
	/// </summary>
	/// <param name="bossTreeItem">Boss tree item.</param>
	/// <param name="bossType">Boss type.</param>
	public BossItem(TreeItem bossTreeItem, EBossType bossType)
    {
        // "cladding" is required. "size" and "skeleton" may be absent. The palette node must be a
        // ColorPaletteFacade, or the cast throws.
        skeletonTreeItem = bossTreeItem.getItem("skeleton");
        sizeTreeItem = bossTreeItem.getItem("size");
        claddingInfo = bossTreeItem.getItem("cladding").items;
        colourPalette = (ColorPaletteFacade)bossTreeItem.getItem("bossCustomPalette");
        bossItemType = bossType;
    }

    /// <summary>
    /// Every read builds and returns a new boss instance.
    /// </summary>
    public GameObject bossGameObject
    {
        get
        {
			return makeBoss();

        }
    }

	/// <summary>
	/// Makes the boss, and is a very imporant class, it will construct the skeleton, apply some materials, and add scripts
	/// can create other scripts per boss type, where the correct script is added to the gameObject based on boss type
	/// and then appropriate scripts are added based upon other boss parameters.
	/// </summary>
	/// <returns>The boss.</returns>
	private GameObject makeBoss()
	{
		// Falls back to the shared VillainSkeleton prototype when the boss has no skeleton of its
		// own.
		GameObject skeleton = skeletonTreeItem.Value.GameObject ?? FacadeManager.Instance.getItem ("prototypes.additionalAssets.VillainSkeleton").Value.GameObject;
		GameObject bossObject = (GameObject)UnityEngine.Object.Instantiate(skeleton);
		
		// Destory the old boss enemy //
		Component oldBossEnemy = (Component)bossObject.GetComponent(typeof(GameItem_Enemy));
		// Object.Destroy takes effect at the end of the frame, so the old component still exists
		// while this method runs.
		if(oldBossEnemy != null)
			UnityEngine.Object.Destroy(oldBossEnemy);

		// The armour is always added, because the connectors live on it.
		BossArmour script = (BossArmour)bossObject.AddComponent("BossArmour"); //always add the armour, the armour contains boss connectors

		GameItem_BlackPhantom BlackphantomScript = null;
		GameItem_ToxicReaper ToxicReaperScript = null;
		GameItem_SplitFace SplitfaceScript = null;
		GameItem_JawBlade JawBlade_Script = null;
		GameItem_Thornraxx ThornraxxScript = null;

		// For NOT_SET no script is added, and the later switches do nothing.
		switch (bossItemType)
		{
			case  EBossType.BLACK_PHANTOM:
				BlackphantomScript = (GameItem_BlackPhantom)bossObject.AddComponent("GameItem_BlackPhantom");
				break;
			case  EBossType.TOXIC_REAPER:
				ToxicReaperScript = (GameItem_ToxicReaper)bossObject.AddComponent("GameItem_ToxicReaper");
				break;
			case  EBossType.SPLITFACE:
				SplitfaceScript = (GameItem_SplitFace)bossObject.AddComponent(typeof(GameItem_SplitFace));
				break;
			case  EBossType.JAWBLADE:
				JawBlade_Script = (GameItem_JawBlade)bossObject.AddComponent(typeof(GameItem_JawBlade));
				break;
			case  EBossType.THORNRAXX:
				ThornraxxScript = (GameItem_Thornraxx)bossObject.AddComponent(typeof(GameItem_Thornraxx));
				break;
        }
		
		CharacterController charController = bossObject.GetComponent<CharacterController>();
		Targetable targetable = bossObject.GetComponent<Targetable>();	
					
		// Adds a "follower" child with a non-wrapping PathFollower only if the skeleton has none.
		if (!bossObject.transform.FindChild("follower"))
		{
			GameObject followerObject = new GameObject("follower");
			followerObject.transform.parent = bossObject.transform;
			followerObject.transform.localPosition = Vector3.zero;
			followerObject.transform.localRotation = Quaternion.identity;
			PathFollower pathFollower = (PathFollower)followerObject.AddComponent(typeof(PathFollower));
			pathFollower.AIwrapMode = AIWrapMode.None;
		}
		
		// preInit runs before the armour is built. init runs after it.
		switch (bossItemType)
		{
			case  EBossType.BLACK_PHANTOM:
				 BlackphantomScript.preInit();
				break;
			case  EBossType.TOXIC_REAPER:
				 ToxicReaperScript.preInit();
				break;
			case  EBossType.SPLITFACE:
				 SplitfaceScript.preInit();
				break;
			case  EBossType.JAWBLADE:
				 JawBlade_Script.preInit();
				break;
			case  EBossType.THORNRAXX:
				 ThornraxxScript.preInit();
				break;
        }

        
		// Size defaults to 1 when the boss has no "size" item.
		script.init(claddingInfo, colourPalette, sizeTreeItem == null ? 1.0f : sizeTreeItem.Value.Float);

		switch (bossItemType)
		{
	        	case EBossType.BLACK_PHANTOM:
					BlackphantomScript.init(new TreeItem()); 
					bossObject.name = "BlackPhantom";
					// These types need a CharacterController on the skeleton. JawBlade removes its
					// controller instead.
					charController.center = new Vector3(0,1.25f,0);
					charController.height = 2.2f;
	        		break;
			
	       		case EBossType.TOXIC_REAPER:
					ToxicReaperScript.init(new TreeItem()); 
					bossObject.name = "ToxicReaper";
					charController.center = new Vector3(0,1.05f,0);
					charController.height = 1.88f;				
					break;
			
			case EBossType.SPLITFACE:
					SplitfaceScript.init(new TreeItem());
					bossObject.name = "SplitFace";
					charController.center = new Vector3(0,1.1f,0);
					charController.height = 2.2f;	
					break;
			
			case EBossType.JAWBLADE:
					JawBlade_Script.init(new TreeItem()); 
					bossObject.name = "JawBlade";
					if (charController != null)
						UnityEngine.Object.Destroy(charController);
					break;

			case EBossType.THORNRAXX:
					ThornraxxScript.init(new TreeItem());
					charController.enabled = true;
					break;
		}
				
		
		// The skeleton must have a Targetable. It is configured only after the type script has
		// been initialised.
		targetable.useCharacterController = true;
		targetable.isActiveTarget = true;
		targetable.bodyHeight = 0.0f;
		targetable.headHeight = 0.0f;
		targetable.Init();
		
		bossObject.layer = 12;

		return bossObject; // returns the constructed boss object to the requsting facade/class
    }
	
	
}
