/*
 * Creates a checkpoint from its prefab, copies isActive, onlyOnce and radius onto the instance's
 * CheckpointTrigger, and forwards scene events to it.
 */
using UnityEngine;

[AddComponentMenu("Editor/Checkpoint Prefab Reference")]
public class CheckpointReference : PrefabReference {
	
	public bool isActive = true;
	public bool onlyOnce = true;
	public float radius = 3;

	public override GameObject Create(){
		base.Create();
		if(instance != null){
			CheckpointTrigger checkpointTrigger = (CheckpointTrigger) instance.GetComponent(typeof(CheckpointTrigger));
			checkpointTrigger.isActive = isActive;
			checkpointTrigger.onlyOnce = onlyOnce;
			checkpointTrigger.radius = radius;
		}
		return instance;
	}
	
	public void OnSceneEvent(GameSceneEvent gameSceneEvent){
		if(instance!=null){
			instance.SendMessage("OnSceneEvent", gameSceneEvent);
		}
	}
	/// <summary>
	/// While selected in the editor, shows the trigger radius as a green full circle around the
	/// reference.
	/// </summary>
	void OnDrawGizmosSelected() {
		Gizmos.color = Color.green;
		GizmosPlus.DrawArc(transform.position, transform.forward, 360.0f, radius);
	}
}
