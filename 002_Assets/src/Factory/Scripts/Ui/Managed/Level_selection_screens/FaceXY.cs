using UnityEngine;

//Turns its object to face the target every frame
public class FaceXY : MonoBehaviour
{
	public Transform target;

	void Update()
	{
		if(target != null)
		{
			transform.LookAt(target);
		}
	}
}
