/*
 * Pairs a TreeItem with a reflected method to call on it, holding both as public fields.
 */
using System.Reflection;
using UnityEngine;


	public class UpdatePair
	{
		public TreeItem itemToUpdate;
		public MethodInfo methodToCall;

		// Use this for initialization
		public UpdatePair (TreeItem itemToUpdate, MethodInfo methodToCall)
		{
			this.itemToUpdate = itemToUpdate;
			this.methodToCall = methodToCall;
		}
		
	}
