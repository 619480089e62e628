/*
 * Declares an empty TreeItem subclass whose constructor does nothing.
 */
using UnityEngine;

public class EncryptionFacade : TreeItem {
	
	public EncryptionFacade ()
	{
	
	}
}
