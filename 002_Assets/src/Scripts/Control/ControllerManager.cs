/*
 * Enables or disables the IController held by each ControllerProvider component in the loaded
 * scene. Callers can target all of them, or only those on GameObjects that also carry objects of a
 * given type. The overloads taking a string pass it through to DisableController.
 */
using UnityEngine;

public class ControllerManager
{
	#region Find Controllers
	/// <summary>
	/// Returns every ControllerProvider found by Unity's scene search.
	/// </summary>
	private static ControllerProvider[] Find() {
        return Object.FindObjectsOfType(typeof(ControllerProvider)) as ControllerProvider[]; 
    }

	/// <summary>
	/// Maps each found object to its GameObject, either a component's owner or the object itself,
	/// and takes that GameObject's ControllerProvider. Returns null when nothing matches. A
	/// GameObject holding several objects of the type adds its provider once per object, so the
	/// same provider can repeat.
	/// </summary>
	private static ControllerProvider[] FindByType(System.Type type) { 
		Object[] objects = Object.FindObjectsOfType(type);

		if(objects.Length == 0)
			return null;

		ControllerProvider[] controllers = new ControllerProvider[objects.Length];
		int controllerCount = 0;

		foreach(Object gameObject in objects) {
			Component component = gameObject as Component;
			GameObject owner = component != null ? component.gameObject : gameObject as GameObject;
			ControllerProvider productionInput = owner != null ? owner.GetComponent(typeof(ControllerProvider)) as ControllerProvider : null;
			if(productionInput != null) {
				controllers[controllerCount++] = productionInput;
			}
		}

		if(controllerCount == 0)
			return null;

		// Trims the array to the providers actually found.
		if(controllerCount != controllers.Length)
			System.Array.Resize(ref controllers, controllerCount);

		return controllers;
	}
	#endregion
	
	#region Enable
	public static void EnableAll() {
		ControllerProvider[] controllerProviders = Find();
		
		foreach(ControllerProvider controllerProvider in controllerProviders) {
			// Each provider's Controller must already be assigned.
			controllerProvider.Controller.EnableController();
		}
	}
	
	public static void EnableAll(System.Type type) {
		ControllerProvider[] controllerProviders = FindByType(type);

		// FindByType returns null rather than an empty array, hence the check.
		if(controllerProviders != null) {
			foreach(ControllerProvider controllerProvider in controllerProviders) {
				controllerProvider.Controller.EnableController();
			}
		}
	}
	#endregion

	#region Disable
	public static void DisableAll() {
		ControllerProvider[] controllerProviders = Find();
		
		foreach(ControllerProvider controllerProvider in controllerProviders) {
			controllerProvider.Controller.DisableController();
		}

	}
	
	public static void DisableAll(System.Type type) {
		ControllerProvider[] controllerProviders = FindByType(type);

		if(controllerProviders != null) {
			foreach(ControllerProvider controllerProvider in controllerProviders) {
				controllerProvider.Controller.DisableController();
			}
		}
	}
	
	public static void DisableAll(string param) {
		ControllerProvider[] controllerProviders = Find();
		
		foreach(ControllerProvider controllerProvider in controllerProviders) {
			// The string is handed unchanged to each controller's DisableController overload.
			controllerProvider.Controller.DisableController(param);
		}
	}
    public static void DisableAll(System.Type type, string param) {
		ControllerProvider[] controllerProviders = FindByType(type);
		
		if(controllerProviders != null) {
			foreach(ControllerProvider controllerProvider in controllerProviders) {
				controllerProvider.Controller.DisableController(param);
			}
		}
	}
	#endregion
}
