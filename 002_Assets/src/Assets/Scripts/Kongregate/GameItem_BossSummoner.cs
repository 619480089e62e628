/*
 * Places a boss for bossType at this object's position and rotation, either during init when
 * doSpawnOnAwake is set or on a "SummonBoss" event. Afterwards it relays every other event it
 * receives to that boss. The spawnedBoss array also serves as the summoned flag, so a summoner
 * summons only once.
 */
using UnityEngine;

public class GameItem_BossSummoner : GameItem
{
	public EBossType bossType;
	public bool doSpawnOnAwake;
	private GameObject[] spawnedBoss;
	
	public override void init( TreeItem treeItemReference )
	{
		base.init( treeItemReference );
		if ( doSpawnOnAwake )
		{
			summonBoss();
		}
	}
	
	public override void receiveEvent( TreeItem treeItem )
	{
		string eventToSend = treeItem.getItem("event").Value.String;
		switch ( eventToSend )
		{
			case "SummonBoss":
				summonBoss();
				break;
			default:
				if ( Debug.isDebugBuild ) { Debug.Log("BossSummoner received : " + eventToSend ); }
				// Until a boss has been summoned, events other than SummonBoss are dropped here.
				if ( spawnedBoss != null )
				{
					if ( Debug.isDebugBuild ) { Debug.Log("BossSummoner passing on that event to the boss " + spawnedBoss[0].name ); }
					// Each event reaches the boss twice: once as a scene event with spawnedBoss as
					// its receivers, and once below through the boss's own GameItem.receiveEvent.
					FacadeManager.gameSceneFacade.triggerGameSceneEvent( gameObject, eventToSend, spawnedBoss );
					foreach ( var g in spawnedBoss )
					{
						GameItem infoItem = (GameItem)g.GetComponent( typeof ( GameItem ) );
						if ( infoItem != null )
						{
							infoItem.receiveEvent ( treeItem );
						}
					}
				}
				break;
		}
	}
	
	public void summonBoss()
	{
		if ( spawnedBoss != null )
		{
			return;
		}
		GameObject instance = FacadeManager.dataFacade.bossFacade[ bossType ].bossGameObject;
		instance.transform.position = transform.position;
		instance.transform.rotation = transform.rotation;
		spawnedBoss = new GameObject[1]{instance};
	}
	
	void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawSphere ( transform.position, 0.2f );
		GizmosPlus.DrawArrow( transform.position, transform.forward, transform.right, 0.6f, 0.9f, 1.2f, 5f );
	}
}
