/*
 * Makes a light and renderer pulse as an alarm while it is switched on, with "on" and "off" events
 * that also start and stop a looping sound.
 */
using UnityEngine;

public class GameItem_Alarm : GameItem {

	public float alarmPeriod = 1.0f;
	private float alarmTime;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if(light.enabled) UpdateAlarm();
	}

	private void UpdateAlarm()
	{
		// The intensity runs from 0 to 2 over one alarmPeriod, and the renderer is hidden while it
		// is below 0.5, which is one third of each period (for example 0.58 to 0.92 seconds with a
		// period of 1).
		light.intensity = Mathf.Sin(2*Mathf.PI*alarmTime/alarmPeriod) + 1;
		renderer.enabled = light.intensity > 0.5f;
		alarmTime += Time.deltaTime;
	}	

	public override void receiveEvent (TreeItem treeItem)
	{
		switch(treeItem.getItem("event").Value.String){
			case "on":
				light.enabled = true;
				// Restarting at zero begins each alarm at intensity 1, and the direct UpdateAlarm
				// call sets the visuals before the next frame.
				alarmTime = 0.0f;
				audio.loop = true;
				audio.Play();
				UpdateAlarm();
			break;
			case "off":
				light.enabled = false;
				renderer.enabled = false;
				audio.Stop();
			break;
		}
	}

}
