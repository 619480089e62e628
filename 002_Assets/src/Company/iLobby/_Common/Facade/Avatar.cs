/*
 * Holds a hero's equipment state as a tree item, with 17 connector nodes, CON_01 to CON_17, each
 * naming an equipped hero item id and a colour slot. init caches these nodes and ties the avatar
 * to its colour palette, so palette changes recolour the attached game objects. RefreshStats later
 * derives combat stats from the equipped items. Spawned item objects are registered with
 * setConnectedHeroItem; until then a connector's game object is null and recolouring skips it.
 */
using ZALVITIA;
using UnityEngine;

/**
*<p>
*	<h3>DESCRIPTION:</h3>
*	Player's Avatar for save/load and creating reasonable statistics.
*</p>
*@see ZALVITIA.TreeItem;
*/
public class Avatar : TreeItem
{
	/// <summary>
	/// Cached view of one connector's tree nodes together with the game object spawned for it.
	/// </summary>
	internal struct Connector
	{
		public TreeItem heroItemId;
		public TreeItem colorSlot;
		public GameObject heroItemGameObject;
		public HeroItem heroItem;
	}

	private const int NUM_CONNECTORS = 17;

	//Cache stats
	private int armour;
	private int shortDamage;
	private int longDamage;
	private int range;
	private int attack;
	private float repair;
	private float size;
	private float averageItemLevel;
	public int armourCount;

	//Cache avatar face skin
	private GUISkin heroFaceGUISkin;
	//Default avatar face skin
	private static string SKIN_PATH = "prototypes.screens.heroManager.heroSkin";

	//Reference to ColorPalette
	private ColorPaletteFacade palette;
	//Connector states
	private Connector[] connectors = new Connector[NUM_CONNECTORS];
	private HeroItemFacade hif;


	public GUISkin HeroFaceGUISkin {
		get {
			return getGUISkin ();
		}
	}

	public override void init ()
	{
		hif = FacadeManager.dataFacade.heroItemFacade;

		//Assume default
		repair = 0;
		armour = 0;
		shortDamage = 0;
		longDamage = 0;
		range = 0;
		attack = 0;

		if (getItem ("size") != null) {
			size = getItem ("size").Value.Float;
		} else {
			size = 1f;
		}

		// The palette child must exist and be a ColorPaletteFacade; registering this avatar lets
		// the palette's setColor call changeSlotColor.
		palette = (ColorPaletteFacade)getItem ("playerCustomPalette");
		palette.init ();
		palette.setAvatar (this);

		for (int i = 0; i < NUM_CONNECTORS; i++) {
			// Connector names are one-based and two-digit: index 0 reads "CON_01" and index 16
			// reads "CON_17".
			string fieldName = string.Format ("CON_{0:D2}", (i + 1));
			TreeItem connectorItem = getItem (fieldName);
			connectors [i].heroItemId = connectorItem.getItem ("heroItemId");
			connectors [i].colorSlot = connectorItem.getItem ("colorSlot");
            if (connectors[i].heroItemId == null && Debug.isDebugBuild)
				Debug.LogError ("Null Hero Item ID!");
            if (connectors[i].colorSlot == null && Debug.isDebugBuild)
				Debug.LogError ("Null Color Slot!");

			connectors [i].heroItemGameObject = null;
		}
	}

	/// <summary>
	/// Resolves the face skin once and caches it, including the default fallback, so later calls
	/// skip the lookups.
	/// </summary>
	public GUISkin getGUISkin ()
	{
		if (heroFaceGUISkin != null) {
			return heroFaceGUISkin;
		}

		TreeItem heroFaceStyleIdItem = getItem ("heroFaceGUISkin");
		TreeItem skinItem = null;
		if (heroFaceStyleIdItem != null) {
			// A lookUp entry holds the path of the skin item; without one, the id is looked up
			// under prototypes.additionalAssets instead.
			TreeItem styleLinkItem = FacadeManager.Instance.getItem ("lookUp." + heroFaceStyleIdItem.Value.String);
			if (styleLinkItem != null) {
				skinItem = FacadeManager.Instance.getItem(styleLinkItem.Value.String);
			} else {
				skinItem = FacadeManager.Instance.getItem ("prototypes.additionalAssets." + heroFaceStyleIdItem.Value.String);
			}
		}

		if (skinItem != null) {
			heroFaceGUISkin = skinItem.Value.GUISkin;
		} else {
			heroFaceGUISkin = FacadeManager.Instance.getItem (SKIN_PATH).Value.GUISkin;
			if (Debug.isDebugBuild)
				Debug.LogWarning ("Unable to find hero face skin for [" + getId () + "] using default instead.");
		}

		return heroFaceGUISkin;
	}

	public void changeSlotColor (int slot, string colorString)
	{
		// Every connector whose colour slot equals the given slot is recoloured, so one palette
		// entry can tint several items.
		foreach (Connector connector in connectors) {
			if (connector.colorSlot.Value.Int == slot) {
				if (connector.heroItemGameObject == null || connector.heroItemId == null)
					continue;

				HeroItem heroItem = hif [connector.heroItemId.Value.String];
				if (heroItem == null || heroItem.component == null)
					continue;

				heroItem.component.setHeroItemColor (colorString, connector.heroItemGameObject);
			}
		}
	}

	public void setConnectedHeroItem (string connectorName, GameObject heroItem)
	{
		// Reads the digits after "CON_", so "CON_05" maps to index 4; the name must be one of
		// CON_01 to CON_17.
		int index = System.Int32.Parse (connectorName.Substring (4)) - 1;
		connectors [index].heroItemGameObject = heroItem;
	}

	
	/// <summary>
	/// Recomputes all cached stats from scratch, using the items currently named in the connectors;
	/// ids the hero item facade does not return are ignored.
	/// </summary>
	public void RefreshStats ()
	{
		armourCount = 0;
		bool meleeAvailable = false;
		bool gunAvailable = false;
		
		// Set default stats.
		repair = 0;
		armour = 0;
		shortDamage = 0;
		longDamage = 0;
		range = 0;
		attack = 0;
		
		averageItemLevel = 0;
		float equippedNumber = 0;
		for (int i = 1; i <= NUM_CONNECTORS; i++) {
			TreeItem heroItemId = connectors [i - 1].heroItemId;
			if (heroItemId != null) {
				HeroItem heroItem = hif [heroItemId.Value.String];
				if (heroItem != null ) {
					equippedNumber ++;
					averageItemLevel += heroItem.state.level;

					// Only the first gun and the first melee item found, in connector order,
					// supply damage, range and attack; later ones are logged and ignored.
					if (heroItem.isGunItem) {
						// Gun items.
						if (gunAvailable) {
							if (Debug.isDebugBuild)
								Debug.LogError ("Found >1 long range weapon on " + getId () + ", ignoring '" + heroItemId.Value.String);
						} else {
							longDamage = heroItem.stats.Damage;
							range = heroItem.stats.Range;
							gunAvailable = true;
						}
					} else if (heroItem.isMeleeItem) {
						// Melee items.
						if (meleeAvailable) {
							if (Debug.isDebugBuild)
								Debug.LogError ("Found >1 short range weapon on " + getId () + ", ignoring '" + heroItemId.Value.String);
						} else {
							shortDamage = heroItem.stats.Damage;
							attack = heroItem.stats.Attack;
							meleeAvailable = true;
						}
					} else if (heroItem.isArmourItem) {
						// Armour items.
						armour += heroItem.stats.Armour;
						repair += heroItem.stats.Repair;
						armourCount++;
					}
				}
			}
		}
		// Averages over the items actually found, e.g. levels 8, 9 and 10 give 27 / 3 = 9.
		if (equippedNumber > 0)
			averageItemLevel /= equippedNumber;
		if (armourCount > 1) {
			// Example: armour values 4 and 7 give 11 / 2 = 5.5, which rounds to 6; repair is
			// rounded the same way but stays a float.
			armour = (int)Mathf.Round ((float)armour / armourCount);
			repair = (int)Mathf.Round (repair / armourCount);
		}
		// An average of exactly 9 adds 1 to the "maxHero" stat in slot 0 of the mission
		// statistics, which holds the general game stats, and it does so on every refresh that
		// reaches it.
		if (averageItemLevel == 9) {
			FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.incrementInt ("maxHero", 1, 0);
		}
	}
	

	public float AverageItemLevel {
		get {
			return averageItemLevel;
		}
	}
	public float Repair {
		get {
			return repair;
		}
	}

	public int Armour {
		get {
			return armour;
		}
	}
	public int ShortDamage {
		get {
			return shortDamage;
		}
	}
	public int Attack {
		get {
			return attack;
		}
	}
	public int LongDamage {
		get {
			return longDamage;
		}
	}

	public int Range {
		get {
			return range;
		}
	}

	public float Size {
		get {
			return size;
		}
	}
	public ColorPaletteFacade Palette {
		get {
			return palette;
		}
	}
}
