/*
 * Each update polls the keyboard: Q or Escape dispatches "Global.quit", otherwise P dispatches
 * "CommonGame.respawnPlayer", once per key press.
 */
using UnityEngine;

public class KeyboardFacade : TreeItem
{
	public KeyboardFacade ()
	{
	}		
	
	public void update(float elapsedTime)
	{
		if(Input.GetKeyDown(KeyCode.Q) || Input.GetKeyDown(KeyCode.Escape)) FacadeManager.Instance.publicDispatchEvent("Global.quit");
		else if(Input.GetKeyDown(KeyCode.P)) FacadeManager.Instance.publicDispatchEvent("CommonGame.respawnPlayer");
	}
}
