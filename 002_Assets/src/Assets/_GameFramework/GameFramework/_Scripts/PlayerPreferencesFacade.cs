/*
 * Wraps Unity PlayerPrefs to read and write string values by key, turning a null result into an
 * empty string.
 */
using UnityEngine;
using System;

public class PlayerPreferencesFacade : TreeItem {
	public PlayerPreferencesFacade ()
	{
	}
	
	public string getFromPlayerPrefs(string keyString)
	{
		var pref = PlayerPrefs.GetString(keyString);
		return (pref == null) ? String.Empty : pref;
	}	
	
	public void setToPlayerPrefs(string keyString, string valueString)
	{
		PlayerPrefs.SetString(keyString, valueString);
	}
}
