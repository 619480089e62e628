/*
 * Prints a louder or quieter meow in debug builds, depending on the catnip flag.
 */
using UnityEngine;

public class Cat : TreeItem
{
	private bool catnip = false;
	
	public Cat()
	{
	}
	
	public void meow()
	{
		if (Debug.isDebugBuild) Debug.Log(catnip ? "MEOOOWWW!!!" : "Meooow");
	}

	/// <summary>
	/// Write-only: the flag can be set here, and only meow reads it.
	/// </summary>
	public bool Catnip {
		set {
			catnip = value;
		}
	}

}
