/*
 * Draws the BoxCollider's outline in green even when unselected, scaling its center and size by
 * the local scale and turning it by the object's rotation.
 */
using UnityEngine;

[AddComponentMenu("Editor/Non-Selected Box Collider Gizmo")]
public class NonSelectedBoundingBox : MonoBehaviour {
	
	void OnDrawGizmos() {
		Gizmos.color = Color.green;
		BoxCollider boxCollider = (BoxCollider) GetComponent(typeof(BoxCollider));
		GizmosPlus.DrawBoundingBox(transform.position + Vector3.Scale(transform.localScale, boxCollider.center), transform.rotation, new Bounds(Vector3.zero, Vector3.Scale(transform.localScale, boxCollider.size)));
	}
}
