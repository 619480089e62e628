/*
 * Draws a five-button, two-column selection grid with a custom skin inside a fixed group, starting
 * with the third button selected.
 */
using UnityEngine;

public class GUITest : MonoBehaviour 
{
	public GUISkin customSkin;
	
	private int selGridInt = 2;
	private string[] selStrings = new string[] {"Grid 1", "Grid 2", "Grid 3", "Grid 4", "Grid 5"};
	
	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
	
	void OnGUI()
	{
		int lastSelGrid = selGridInt;
		
		GUI.skin  = customSkin;
	
		GUI.BeginGroup(new Rect(100,100,200,200));
		selGridInt = GUILayout.SelectionGrid(selGridInt, selStrings, 2, "itemGridBox");
		
		// Only the OnGUI pass in which the selection changed draws this empty cladding1 box.
		if(lastSelGrid != selGridInt)
		{
			GUI.BeginGroup(new Rect(0,0,60,60),string.Empty, "cladding1");
			GUI.EndGroup();
		}
		GUI.EndGroup();
	}
	
	
}
