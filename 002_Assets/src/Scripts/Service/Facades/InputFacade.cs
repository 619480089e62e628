/*
 * Provides a shared keyboard service. Callers register callbacks per key, and these fire on the
 * update after the frame in which that key was first pressed. Registrations are queued and merged
 * at the end of update, and removals only flag a pair, so callbacks can change the lists while a
 * dispatch is running. Named key groups list alternative keys for the same command, and
 * isUserCommandActive checks whether any of them is held right now.
 */
using UnityEngine;
using System.Collections.Generic;

public class CallbackPair
{
	public KeyCode key;
	public Controls.ReturnFunction methodToCall;
	public bool doRemove = false;
	public CallbackPair(KeyCode key, Controls.ReturnFunction methodToCall)
	{
		this.key = key;
		this.methodToCall = methodToCall;
	}
}

public class Controls : TreeItem
{
	public delegate void ReturnFunction();
	
	private static Controls _instance;
	
	public static KeyCode[] UP = new KeyCode[]
	{ 	KeyCode.W, KeyCode.UpArrow };
	
	public static KeyCode[] DOWN = new KeyCode[] 
	{ 	KeyCode.S, KeyCode.DownArrow };
	
	public static KeyCode[] LEFT = new KeyCode[] 
	{ 	KeyCode.A, KeyCode.LeftArrow };
	
	public static KeyCode[] RIGHT = new KeyCode[]
	{ 	KeyCode.D, KeyCode.RightArrow };
	
	public static KeyCode[] ACTION = new KeyCode[]
	{ 	KeyCode.Space, KeyCode.Return };

	public static KeyCode[] ALT_ACTION = new KeyCode[]
	{ 	KeyCode.LeftShift, KeyCode.RightShift };

	public static KeyCode[] ESC = new KeyCode[]
	{ 	KeyCode.Escape, KeyCode.Backspace, KeyCode.Pause };
	

	public static Controls Instance
    {

        get
        {
            return createInstance();
        }
    }
	
	private PlanarTracker mouseTracker;
	
    /// <summary>
    /// Only this list is dispatched; it changes only inside update, never while
    /// callCallbackMethodsFor enumerates it.
    /// </summary>
    private List<CallbackPair> callbackMethods = new List<CallbackPair>();
	
    /// <summary>
    /// New pairs wait here until the end of update, so a callback that registers another callback
    /// does not modify the list being enumerated.
    /// </summary>
    private List<CallbackPair> callbackMethodsToAdd = new List<CallbackPair>();
	
	/// <summary>
	/// Grows with each distinct key registered and is never pruned.
	/// </summary>
	private List<KeyCode> keysTracked = new List<KeyCode>();
	
	private List<KeyCode> lastKeysDown = new List<KeyCode>();
	
	/// <summary>
	/// Any direct construction overwrites _instance, so the most recently built object becomes the
	/// shared one.
	/// </summary>
	public Controls()
	{
		_instance = this;
		
		if (Debug.isDebugBuild)
		{
			Debug.Log("Controls has been created.");
		}
		
	}
	
	public static Controls createInstance()
	{
		Controls _temp = _instance;
		
        if(_temp == null)
        {
            _temp = new Controls();
		}
		
        _instance = _temp;
		
        return _temp;
		
	}
	
	/// <summary>
	/// Keys recorded on the previous call fire once GetKeyDown turns false, which is on the next
	/// frame. update must therefore run once per frame: a second call in the same frame still sees
	/// GetKeyDown as true, skips the callbacks and then clears the list.
	/// </summary>
	public void update()
	{
		// Remove left overs
        for (int i = 0; i < callbackMethods.Count; i++)
		{
			if (callbackMethods[i].doRemove)
			{
				callbackMethods.RemoveAt(i);
				i--;
			}
		}
		
		for (int i = 0; i < lastKeysDown.Count; i++)
		{
			if (!Input.GetKeyDown(lastKeysDown[i]))
			{
				if (Debug.isDebugBuild)
				{
					Debug.Log(" !v!v!v!v!v OnKeyDown no longer registered for [" + lastKeysDown[i] + "]! Firing callback functions.");
				}
				
				callCallbackMethodsFor(lastKeysDown[i]);
			}
		}
		if (lastKeysDown.Count > 0)
		{
			lastKeysDown.Clear();
		}
		
        if(Input.anyKey)
        {
			for (int i = 0; i < keysTracked.Count; i++)
			{
				if (Input.GetKeyDown(keysTracked[i]))
				{
					if (Debug.isDebugBuild)
					{
						Debug.Log(" vvvvvvvvvv OnKeyDown registered for [" + keysTracked[i] + "]");
					}
					lastKeysDown.Add(keysTracked[i]);
				}
			}
		}
		
		int count = callbackMethodsToAdd.Count;
		for (int i = 0; i < count; i++)
		{
			callbackMethods.Add(callbackMethodsToAdd[0]);
			callbackMethodsToAdd.RemoveAt(0);
		}
	}
	
	public void addCallbackOnUserCommandEnd(KeyCode[] keys, ReturnFunction returnFunction)
	{
		foreach (KeyCode key in keys)
		{
			addCallbackOnUserCommandEnd(key, returnFunction);
		}
	}
	
	public void addCallbackOnUserCommandEnd(KeyCode key, ReturnFunction returnFunction)
	{
		callbackMethodsToAdd.Add(new CallbackPair(key, returnFunction));
		if (!keysTracked.Contains(key))
		{
			keysTracked.Add(key);
		}
	}
	
	/// <summary>
	/// Delegates match by method and target. Only merged pairs are searched, so a pair still
	/// waiting to be added is not flagged. A flagged pair is dropped at the start of the next
	/// update.
	/// </summary>
	public void removeCallbackOnUserCommandEnd(KeyCode key, ReturnFunction returnFunction)
	{
		for (int i = 0; i < callbackMethods.Count; i++)
		{
			if(callbackMethods[i].key == key && callbackMethods[i].methodToCall == returnFunction)
			{
				callbackMethods[i].doRemove = true;
			}
		}
	}
	
	public void removeCallbackOnUserCommandEnd(KeyCode[] keys, ReturnFunction returnFunction)
	{
		foreach (KeyCode key in keys)
		{
			removeCallbackOnUserCommandEnd(key, returnFunction);
		}
	}
	
	private void callCallbackMethodsFor(KeyCode key)
	{
		foreach(CallbackPair pair in callbackMethods)
		{
			if(pair.key == key)
			{
				pair.methodToCall();
			}
		}
	}
	
	public bool isUserCommandActive(KeyCode[] keys)
	{
		foreach (KeyCode key in keys)
		{
			if (isUserCommandActive(key))
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Reports a held key, not a new press.
	/// </summary>
	public bool isUserCommandActive(KeyCode key)
	{
		return Input.GetKey(key);
	}
}
