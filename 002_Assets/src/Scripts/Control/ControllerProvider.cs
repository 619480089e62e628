/*
 * Holds an IController on a GameObject so that ControllerManager can find it by component type.
 */
using UnityEngine;

public class ControllerProvider : MonoBehaviour
{
	private IController _controller;
	
	public IController Controller {
		get {
			return _controller;
		}
		set {
			_controller = value;
		}
	}
}
