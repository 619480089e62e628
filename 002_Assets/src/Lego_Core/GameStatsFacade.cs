/*
 * Tracks per-mission player stats as tree-item children: health, score, checkpoint, elapsed time
 * and kills. GameSceneManager calls init once, reset on every scene load, and startLevel for game
 * scenes. startLevel also records analytics, snapshots hero points and starts the timer. While the
 * timer runs, update advances the mission time and regenerates health up to the cap taken from the
 * avatar's armour, and score crossing each multiple of SCORE_HP_RATIO earns hero points.
 */
using UnityEngine;
using Playtomic;

public class GameStatsFacade : TreeItem
{
    // tonks/second
    public static float SECONDS_TAKEN_TO_RESTORE_REPAIR_VALUE_IN_HIT_POINTS = 50;

    /// <summary>
    /// Score per hero point. For example, with 1000 here, going from 950 to 1050 earns one point.
    /// </summary>
    public static float SCORE_HP_RATIO = 1000;
    /// <summary>
    /// Snapshot taken in startLevel, so HeroPointsGained counts only points earned during the
    /// current level.
    /// </summary>
    public int startingHeroPoints = 0;
    private bool didWin = false;
    private bool isTimerRunning = false;

    private TreeItem health;
    private TreeItem score;
    private TreeItem checkpoint;
    private TreeItem time;
    private TreeItem kills;
    /// <summary>
    /// The health cap and the value reset and resetHealth restore. init takes it from the tree, and
    /// reset replaces it with the avatar's armour.
    /// </summary>
    private float initHealth;
    private int initScore;
    /// <summary>
    /// Health regained per second. For example, an avatar Repair of 100 with the divisor of 50
    /// gives 2 per second.
    /// </summary>
    private float repair;
    private string initCheckpoint;
    private PlayerDataFacade pDF;
    private ThirdPersonController tPC;

    public int Health
    {
        get { return (int)health.Value.Float; }
    }

    public float HealthFloat
    {
        get { return health.Value.Float; }
    }
    /// <summary>
    /// Fraction of the cap. For example, 30 out of 120 gives 0.25.
    /// </summary>
    public float HealthAsDecimal
    {
        get { return health.Value.Float / initHealth; }
    }

    public int Score
    {
        get { return (int)score.Value.Int; }
    }

    public int Kills
    {
        get { return (int)kills.Value.Int; }
    }

    public float MissionTime
    {
        get { return (float)time.Value.Float; }
    }

    public int HeroPointsGained
    {
        get { return FacadeManager.dataFacade.heroPointsFacade.currentHeroPoints - startingHeroPoints; }
    }

    public string Checkpoint
    {
        get { return checkpoint.Value.String; }
        set { checkpoint.Value.String = value; }
    }

    /// <summary>
    /// The "health", "score", "checkpoint", "time" and "kills" children must exist, since every
    /// property reads through these cached items.
    /// </summary>
    public override void init()
    {
        health = getItem("health");
        score = getItem("score");
        checkpoint = getItem("checkpoint");
        time = getItem("time");
        kills = getItem("kills");

        initHealth = HealthFloat;
        initScore = 0;
        // The checkpoint captured here is what reset and endLevel restore.
        initCheckpoint = Checkpoint;
    }

    public void reset()
    {
        pDF = FacadeManager.dataFacade.persistantDataFacade.playerDataFacade;
        // Stats are refreshed before Repair and Armour are read, so the regeneration rate and
        // health cap follow the avatar's current values.
        pDF.CurrentAvatar.RefreshStats();
        repair = pDF.CurrentAvatar.Repair / SECONDS_TAKEN_TO_RESTORE_REPAIR_VALUE_IN_HIT_POINTS;

        health.Value.Float = pDF.CurrentAvatar.Armour;
        initHealth = health.Value.Float;
        score.Value.Int = initScore;
        checkpoint.Value.String = initCheckpoint;

        // tPC must be set before logKill and update use it; startLevel looks it up again after the
        // scene has been parsed.
        tPC = FacadeManager.gameSceneFacade.findPlayer();
    }

    public void startLevel()
    {
        MissionDataFacade mDF = FacadeManager.dataFacade.getItem("persistantDataFacade.missionDataFacade") as MissionDataFacade;

        // The active mission's scene name is used for the analytics events below.
        mDF.ActivateMission = true;
        string levelName = mDF.GetActiveMission().location.scene;

        Analytics.Instance().MapName = levelName;
        Analytics.Instance().CharacterName = FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.CurrentHero;

        if (Debug.isDebugBuild)
        {
            Debug.Log("Analytics: Played level " + levelName);
        }

        Playtomic.Log.CustomMetric("Played " + levelName, "Played Levels");
        UnityAnalytics.Instance.Custom("Played Levels", "Played " + levelName);
        if (Debug.isDebugBuild)
        {
            Debug.Log("Analytics: Hero: " + Analytics.Instance().CharacterName);
        }
        if (Debug.isDebugBuild)
        {
            Debug.Log("Analytics: Level: " + levelName);
        }

        Playtomic.Log.CustomMetric("" + Analytics.Instance().CharacterName + "_" + levelName, "Hero Played Levels");
        UnityAnalytics.Instance.Custom("Hero Played Levels", "" + Analytics.Instance().CharacterName + "_" + levelName);
        Analytics.Instance().MapName = levelName;

        startingHeroPoints = FacadeManager.dataFacade.heroPointsFacade.currentHeroPoints;

        // Setting the timer flag lets update start advancing the time and regenerating health.
        isTimerRunning = true;
        time.Value.Float = 0;

        tPC = FacadeManager.gameSceneFacade.findPlayer();

        // Switch Off Tutorial mode
        if (FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.IsPlayerDoingTutorial
           && FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.HasCompletedTutorials)
        {
            // Tutorial mode is dropped only once every tutorial is complete.
            FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.IsPlayerDoingTutorial = false;
        }
    }

    /// <summary>
    /// Restores every stat to its starting value and deactivates the mission. The cap stays at
    /// whatever value reset last set.
    /// </summary>
    public void endLevel()
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("MissionStatsFacade: Level has ended. Stats reset.");
        }
        MissionDataFacade mDF = FacadeManager.dataFacade.getItem("persistantDataFacade.missionDataFacade") as MissionDataFacade;
        mDF.ActivateMission = false;

        health.Value.Float = initHealth;
        score.Value.Int = initScore;
        checkpoint.Value.String = initCheckpoint;
        isTimerRunning = false;
        didWin = false;
        time.Value.Float = 0;
        kills.Value.Int = 0;
    }

    public void startTimer()
    {
        isTimerRunning = true;
        time.Value.Float = 0;
    }

    public void stopTimer()
    {
        isTimerRunning = false;
        time.Value.Float = 0;
    }

    public void resetHealth()
    {
        health.Value.Float = initHealth;
    }

    public void win()
    {
        didWin = true;
    }

    public bool hasWon()
    {
        return didWin;
    }

    public int addHealth(int healthToAdd)
    {
        return addHealth((float)healthToAdd);
    }

    /// <summary>
    /// If health is already at or above the cap, the full amount is returned as an int, for example
    /// 7.6 gives 7. Otherwise health is clamped to the cap.
    /// </summary>
    public int addHealth(float healthToAdd)
    {
        if (Health >= initHealth)
        {
            return (int)healthToAdd;
        }

        float currentHealth = HealthFloat;

        float fakeHealth = currentHealth + healthToAdd;

        health.Value.Float = Mathf.Min(fakeHealth, initHealth);

        // For example, with a cap of 100, current health 90 and 25 added, health becomes 100 and
        // the method returns 0.
        return Health <= initHealth ? 0 : (int)(fakeHealth - initHealth);
    }

    public bool removeHealth(int healthToRemove)
    {
        return removeHealth((float)healthToRemove);
    }

    /// <summary>
    /// Returns true when the player is at zero health. For example, 10 minus 15 clamps to 0 and
    /// returns true; if health was already zero, nothing changes.
    /// </summary>
    public bool removeHealth(float healthToRemove)
    {
        if (Health <= 0)
        {
            return true;
        }

        float currentHealth = HealthFloat;
        float fakeHealth = currentHealth - healthToRemove;
        health.Value.Float = Mathf.Max(fakeHealth, 0);

        if (Debug.isDebugBuild)
        {
            Debug.Log("Health removed. New health: " + health.Value.Float + "/" + initHealth);
        }

        return HealthFloat <= 0;
    }

    public int addScore(int scoreToAdd)
    {
        //Check if over threshold
        int heroPointsNumber = Mathf.FloorToInt(((float)Score + (float)scoreToAdd) / SCORE_HP_RATIO) - Mathf.FloorToInt(Score / SCORE_HP_RATIO);
        // Earned points are computed from the score before it is updated. For example, a score of
        // 1950 plus 2100 gives floor(4.05) minus floor(1.95), that is 4 minus 1, or 3 points.
        if (heroPointsNumber != 0)
        {
            FacadeManager.dataFacade.heroPointsFacade.addHeroPointsEarnedThroughGamePlay(heroPointsNumber);
        }

        score.Value.Int = Score + scoreToAdd;
        return Score;
    }


    public void logKill(bool tellPlayer)
    {
        // Lifetime Kills - for Stats
        FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.incrementInt("totalKills", 1);
        // Mission Kills - for changing displays
        FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.incrementInt("gameKills", 1, 0); 

        // The mission count resets in endLevel; the lifetime total lives in the persistent mission
        // stats.
        kills.Value.Int++;

        // Telling the player relies on tPC having been set by reset or startLevel.
        if (tellPlayer)
        {
            tPC.logKill();
        }
    }

    /// <summary>
    /// Has no effect until startLevel or startTimer sets the timer flag.
    /// </summary>
    public void update()
    {
        if (!isTimerRunning)
        {
            return;
        }

        time.Value.Float += Time.deltaTime;

        // Regeneration stops at zero health or once the controller reports death, so a dead player
        // isn't revived. addHealth clamps the gain at the cap.
        if (HealthFloat > 0 && !tPC.Dead)
        {
            addHealth(repair * Time.deltaTime);
        }
    }
}
