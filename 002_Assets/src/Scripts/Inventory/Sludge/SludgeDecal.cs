/*
 * Shows or hides every MeshRenderer under the given object and sets their material alpha together.
 */
using UnityEngine;

public class SludgeDecal 
{
	private MeshRenderer[] decals;
	private bool enabled = false;
	private Color color = Color.white;

	public SludgeDecal(GameObject toxicSludge)
	{
		decals = toxicSludge.GetComponentsInChildren<MeshRenderer>();
		Enabled = false;
	}
	
	public bool Enabled
	{
		get { return enabled; }
		set
		{
			enabled = value;
			if (decals == null) return;
			// Enabling sets alpha to 0 and disabling sets it to 1. Alpha changes only the colour.
			color.a = enabled ? 0.0f : 1.0f;
			foreach(MeshRenderer renderer in decals)
			{
				renderer.enabled = enabled;
				renderer.material.color = color;
			}
		}
	}

	public float Alpha
	{
		get { return color.a; }
		set 
		{
			if (decals == null) return;
			color.a = value;
			foreach(MeshRenderer renderer in decals)
			{
				renderer.material.color = color;
			}
		}
	} 
}
