/*
 * Tracks a hero item's unlock and level state: one shared blueprint "locked" flag, plus a level
 * and a friendLocked flag for each character listed under the player's avatarDataFacade. init must
 * run before anything else. It builds the per-character arrays in avatarDataFacade order and adds
 * any missing tree items with default values. The properties read the entry for the player's
 * current hero. setLevel writes one character's level, clears the locks, and asks that character's
 * Avatar to refresh its stats.
 */
using UnityEngine;
using System;

public class HeroItemState : TreeItem
{
	public bool isPlayerItem = false;
	private TreeItem levelItem;
	private TreeItem blueprintLockedItem;
	private TreeItem friendLockedItem;
	
	private HeroItem	hI;
	
	/// <summary>
	/// Character names taken from the parent's comma-separated "users" value; null when there are
	/// none.
	/// </summary>
	private string[]	users;
	private bool		hasHeroUsers = false; 
	
	/// <summary>
	/// charNames, levelItemByChar and friendlockedItemByChar share one index: the position of the
	/// character in avatarDataFacade.items.
	/// </summary>
	private string[]	charNames;
	private TreeItem[]	levelItemByChar;
	private TreeItem[]	friendlockedItemByChar;
	
	private PlayerDataFacade pDF;
	
	public HeroItemState()
	{

	}
	
	/// <summary>
	/// Needs the current hero to be one of the names found in init, because currentCharIndex is -1
	/// otherwise.
	/// </summary>
	public int level
	{
		get
		{
			return levelItemByChar[currentCharIndex].Value.Int;
		}
	}
	public int getLevelFor(int charIdx)
	{
		return levelItemByChar[charIdx].Value.Int;
	}
	
	/// <summary>
	/// setLevel refuses any level above this value.
	/// </summary>
	public int MaxLevel	{
		get {
			return hI.numRnDLevels;
		}
	}
	
	public bool friendLocked
	{
		get
		{
			return friendlockedItemByChar[currentCharIndex].Value.Bool;
		}
	}
	
	public bool blueprintLocked
	{
		get
		{
			return blueprintLockedItem.Value.Bool;
		}
		set
		{
			blueprintLockedItem.Value.Bool = value;
		}
	}
	
	public bool IsBlueprintItem
	{
		get { return !hasHeroUsers; }
	}
	
	/// <summary>
	/// Searches charNames by name on every read.
	/// </summary>
	public int currentCharIndex
	{
		get
		{
			return getIndexByName(pDF.CurrentHero);
		}
	}
	
	public void init(HeroItem hI)
	{
		this.hI = hI;
		
		blueprintLockedItem = getItem("locked");
		if(blueprintLockedItem == null)
		{
			// A missing "locked" flag defaults to true, and its dirty flag is cleared.
			blueprintLockedItem = addItem(createTreeItem("locked"));
			blueprintLockedItem.isAttribute = true;
			blueprintLockedItem.Value.Bool = true;
			blueprintLockedItem.Value.isDirty = false;
		}
		
		pDF = FacadeManager.dataFacade.persistantDataFacade.playerDataFacade;
		
		TreeItem 	avDF = pDF.getItem("avatarDataFacade");
		int			n = avDF.numItems;
		
		charNames = new string[n];
		levelItemByChar = new TreeItem[n];
		friendlockedItemByChar = new TreeItem[n];
		
		TreeItem userListItem = parent.getItem("users");
		users = null;
		// An empty value or the value "None" counts as having no users. For example, "A,B" gives
		// users = {"A","B"}.
		hasHeroUsers = (userListItem != null && userListItem.Value.String.Length > 0 && userListItem.Value.String != "None");
		if (hasHeroUsers)
		{
			users = userListItem.Value.String.Split(',');
			// Items that have users are never blueprint-locked.
			blueprintLockedItem.Value.Bool = false;
			blueprintLockedItem.Value.isDirty = false;
		}

		int charIdx = 0;
		foreach (TreeItem charItem in avDF.items)
		{
			charNames[charIdx] = charItem.getId();
			TreeItem heroStateItem = getItem(charNames[charIdx]);
			// Items from addHeroState already contain level and friendLocked, so the default
			// blocks below are skipped for them.
			if (heroStateItem == null)
			{
				// Character doesn't exist in savefile yet, create
				heroStateItem = addHeroState(charNames[charIdx]);
				addItem(heroStateItem);
			}
			
			friendlockedItemByChar[charIdx] = heroStateItem.getItem("friendLocked");
			if (friendlockedItemByChar[charIdx] == null)
			{
				friendlockedItemByChar[charIdx] = heroStateItem.addItem(createTreeItem("friendLocked"));
				friendlockedItemByChar[charIdx].isAttribute = true;
				// Starts as locked when there are users, then is unlocked for each character named
				// in users.
				friendlockedItemByChar[charIdx].Value.Bool = hasHeroUsers;
				if (hasHeroUsers)
				{
					// Lock by default
					foreach(string user in users)
					{
						if (charNames[charIdx] == user)
						{
							friendlockedItemByChar[charIdx].Value.Bool = false;
						}
					}
				}
				friendlockedItemByChar[charIdx].Value.isDirty = false;
			}
		
			levelItemByChar[charIdx] = heroStateItem.getItem("level");
			if (levelItemByChar[charIdx] == null)
			{
				levelItemByChar[charIdx] = heroStateItem.addItem(createTreeItem("level"));
				levelItemByChar[charIdx].isAttribute = true;
				// The default level is 0 when the item is blueprint-locked or friend-locked, and 1
				// otherwise. For example, with users "A", character A gets 1 and character B gets
				// 0.
				levelItemByChar[charIdx].Value.Int = (!blueprintLockedItem.Value.Bool && blueprintLockedItem.Value.isDirty) || (blueprintLockedItem.Value.Bool || friendlockedItemByChar[charIdx].Value.Bool)? 0 : 1;
				levelItemByChar[charIdx].Value.isDirty = false;
			}
		
			charIdx++;
		}
		
	}
	
	/// <summary>
	/// Sets up the necessary data to track hero item state for per-character state
	/// </summary>
	/// <param name="heroName">
	/// A <see cref="System.String"/>: String representation of character
	/// </param>
	private TreeItem addHeroState(string heroName)
	{
		// With users, a named character gets level 1 and is unlocked, and every other character
		// gets 0 and is friend-locked. With no users, every character gets level 0 and is
		// unlocked.
		TreeItem heroStateItem = createTreeItem(heroName);
		
		TreeItem lvl 		= heroStateItem.addItem(createTreeItem("level"));
		TreeItem friendlock = heroStateItem.addItem(createTreeItem("friendLocked"));

		// First check if this item should be given out by default
		if (hasHeroUsers)
		{
			lvl.Value.Int 		 = 0;
			friendlock.Value.Bool = true;
		
			foreach (string user in users)
			{
				if(heroName == user)
				{
					lvl.Value.Int 		 = 1;
					friendlock.Value.Bool = false;
				}
			}
		}
		else	// Give starting level
		{
			lvl.Value.Int 			= 0;
			friendlock.Value.Bool 	= false;
		}

		lvl.Value.isDirty = false;
		friendlock.Value.isDirty = false;

		return heroStateItem;
	}

	/// <summary>
	/// Goes through setLevel, so the MaxLevel check still applies.
	/// </summary>
	public void levelUp(int charIndex)
	{
		setLevel(charIndex, levelItemByChar[charIndex].Value.Int + 1);
	}
	public void setLevel(string charName, int newLevel)
	{
		for (int idx = 0; idx < charNames.Length; idx++)
		{
			// No break, so every index with a matching name is updated.
			if (charNames[idx] == charName)
			{
				setLevel(idx, newLevel);
			}
		}
	}
	public void setLevel(int charIndex, int newLevel)
	{
		// A level above the max only logs a warning and changes nothing. A level equal to MaxLevel
		// is allowed.
		if(newLevel > MaxLevel)
		{
			if (Debug.isDebugBuild) Debug.LogWarning("Cannot set level '" + parent.getId() + "' -- new level higher than max");
		}
		else
		{
			levelItemByChar[charIndex].Value.Int = newLevel;
			
			// Setting any level clears the shared blueprint lock and this character's friend lock.
			blueprintLocked = false;
			friendlockedItemByChar[charIndex].Value.Bool = false;
			
			Avatar avatarDF = (Avatar)pDF.getItem("avatarDataFacade." + charNames[charIndex]);
			avatarDF.RefreshStats();
		}
	}

	private int getIndexByName(string heroName)
	{
		for (int idx = 0; idx < charNames.Length; idx++)
		{
			if (charNames[idx] == heroName)
			{
				return idx;
			}
		}
		return -1;
	}
}
