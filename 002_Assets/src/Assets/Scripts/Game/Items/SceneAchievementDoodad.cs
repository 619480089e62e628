/*
 * Updates a persistent mission stat named by key when scene events arrive, optionally only inside
 * a timing window and only when another stat passes a comparison. A "Start Timer" event records
 * the window's start on this component, and other events are gated by that time. The stat is read
 * and written at the current mission's index plus one, or at index 0 when generalGameStat is set.
 */
using UnityEngine;

[AddComponentMenu("Game Items/SceneAchievementDoodad")]
public class SceneAchievementDoodad : MonoBehaviour {
	
	public string key;
	public int intValue;
	public float floatValue;
	public string stringValue;
	public bool generalGameStat;
	
	public string checkAgainstOtherStat = null; //any stat of key name
	public string checkAgainstOtherStatOperator = "==";
	public string checkAgainstOtherStatValue; //value of stat to check against, to allow the action to go ahead
	
	private float timerStartTime;
	public float timedAchievementDuration; //additional time this action must be performed within - requires another SceneAchievementDoodad to start the timer
	public ESADtimerAction timerAction; //action to perform if clocked within timedAchievementDuration
	public enum ESADtimerAction{ TIME_LESS_THAN_DURATION, TIME_EQUALS_DURATION, TIME_GREATER_THAN_DURATION }
	
	void Start () {
	
	}
	
	public void OnSceneEvent(GameSceneEvent gameSceneEvent){
		if(key==null){ if(Debug.isDebugBuild) Debug.LogError("No key specified for SceneAchievementDoodad"); return; }
		
		// Example with the timer started at 10 s and a 5 s duration: less-than accepts events
		// before 15 s, greater-than accepts them after 15 s, and equals accepts them only within
		// one frame's deltaTime of 15 s. Without a prior Start Timer, the start is 0.
		if(gameSceneEvent.eventType != "Start Timer" && timedAchievementDuration != 0f){
			switch(timerAction){ //are we running a timed event?
				case ESADtimerAction.TIME_LESS_THAN_DURATION:
					if(UnityEngine.Time.time >= timerStartTime + timedAchievementDuration) return;
					break;
					
				case ESADtimerAction.TIME_GREATER_THAN_DURATION:
					if(UnityEngine.Time.time <= timerStartTime + timedAchievementDuration) return;
					break;
					
				case ESADtimerAction.TIME_EQUALS_DURATION:
					if(Mathf.Abs(UnityEngine.Time.time - (timerStartTime + timedAchievementDuration)) > UnityEngine.Time.deltaTime) return;
					break;
			}
		}
		
		
		int missionIndex = FacadeManager.dataFacade.persistantDataFacade.missionDataFacade.currentMission+1;
		if(generalGameStat) missionIndex = 0;
		
		// This check applies to "Start Timer" events too.
		if(checkAgainstOtherStat != null){ //if we must check a stat against a value before continuing
			string statToCheck = FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.getLocalisedValue(missionIndex, checkAgainstOtherStat);
			bool conditionMet = false;
			switch(checkAgainstOtherStatOperator){ //check against operator
				// The == and != operators compare the raw strings, so "1" and "1.0" differ, while
				// the ordering operators parse both sides as floats. An unknown operator leaves
				// the condition false and aborts.
				case "==":
					conditionMet = (checkAgainstOtherStatValue == statToCheck);
					break;
				case "!=":
					conditionMet = (checkAgainstOtherStatValue != statToCheck);
					break;
				case "<":
					conditionMet = (float.Parse(statToCheck) < float.Parse(checkAgainstOtherStatValue));
					break;
				case ">":
					conditionMet = (float.Parse(statToCheck) > float.Parse(checkAgainstOtherStatValue));
					break;
				case "<=":
					conditionMet = (float.Parse(statToCheck) <= float.Parse(checkAgainstOtherStatValue));
					break;
				case ">=":
					conditionMet = (float.Parse(statToCheck) >= float.Parse(checkAgainstOtherStatValue));
					break;
			}
			
			if(!conditionMet) return; //abort event!
			
		}
		
		// Event types not listed here do nothing; each If Higher and If Lower pair passes true or
		// false to the same setter.
		switch (gameSceneEvent.eventType){
			case "Start Timer":
				timerStartTime = Time.time;
				break;
				
			case "Increment Int":
				FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.incrementInt(key, intValue, missionIndex);
				break;
			case "Increment Float":
				FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.incrementFloat(key, floatValue, missionIndex);
				break;
			case "Set String":
				FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.setString(key, stringValue, missionIndex);
				break;
			case "Set Int If Higher":
				FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.setIntIfBetter(key, true, intValue, missionIndex);
				break;
			case "Set Int If Lower":
				FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.setIntIfBetter(key, false, intValue, missionIndex);
				break;
			case "Set Float If Lower":
				FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.setFloatIfBetter(key, false, floatValue, missionIndex);
				break;
			case "Set Float If Higher":
				FacadeManager.dataFacade.persistantDataFacade.playerDataFacade.missionStats.setFloatIfBetter(key, true, floatValue, missionIndex);
				break;
		}
	}
}
