using UnityEngine;

/**
*<p>
*	<h3>DESCRIPTION:</h3>
*	Implementation of the facade pattern to allow easy access of the player's saved data: avatars, current hero and skeleton,
*	tutorial progress, mission statistics and achievements. Is contained within the PersistantDataFacade.
*</p>
*@see ZALVITIA.TreeItem;
*/
public class PlayerDataFacade : TreeItem
{
	public MissionStatisticsFacade missionStats;
	public AchievementsFacade missionAchievements;

	public override void init ()
	{
		//The statistics and achievements look each other up through this facade while they initialise
		missionStats = (MissionStatisticsFacade)getItem ("missionStats");
		missionAchievements = (AchievementsFacade)getItem ("missionAchievements");
		base.init ();
	}

	public Avatar this [string heroName] {
		get {
			return (Avatar)getItem ("avatarDataFacade." + heroName);
		}
	}

	public string CurrentHero {
		get {
			return getItem ("currentHero").Value.String;
		}
	}

	public string CurrentSkeleton {
		get {
			return getItem ("currentSkeleton").Value.String;
		}
	}

	public Avatar CurrentAvatar {
		get {
			return this [CurrentHero];
		}
	}

	public bool IsPlayerDoingTutorial {
		get {
			return getItem ("isPlayerDoingTutorial").Value.Bool;
		}
		set {
			getItem ("isPlayerDoingTutorial").Value.Bool = value;
		}
	}

	public bool HasCompletedTutorials {
		get {
			return getItem ("hasCompletedTutorials").Value.Bool;
		}
		set {
			getItem ("hasCompletedTutorials").Value.Bool = value;
		}
	}

	//Extra share of enemy strength per average item level of the current hero above the first (0 without a playerLevelBonus entry)
	public float PlayerLevelBonusMultiplier {
		get {
			TreeItem bonusItem = getItem ("playerLevelBonus");
			float level = CurrentAvatar.AverageItemLevel;
			return (bonusItem == null || !(level > 1)) ? 0 : (level - 1) * bonusItem.Value.Float;
		}
	}
}
