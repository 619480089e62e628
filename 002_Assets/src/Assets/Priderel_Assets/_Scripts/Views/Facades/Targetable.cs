using UnityEngine;
using System.Collections.Generic;

/// Something the player (and the enemies) can aim at: where to aim, how it takes hits, and what each viewer saw of it.
[AddComponentMenu("Characters/Targetable")]
public class Targetable : MonoBehaviour
{
	public bool isActiveTarget = true;
	public bool isVisibleTarget = true;
	public bool isMeleeOnly = false;
	public bool canTriggerKillCam = true;
	public int priority = 0;
	
	// aim at the character controller's body (centre) and head (top) when there is one, else at the pivot; heights are added above
	public bool useCharacterController = true;
	public float bodyHeight = 0.0f;
	public float headHeight = 0.0f;
	
	private IProjectileTarget shootable;
	private IMeleeTarget hittable;
	private CharacterController characterController;
	
	// the last sightline each viewer reported (lists, so that an instantiated copy keeps its own)
	private List<GameObject> viewers = new List<GameObject>();
	private List<PlayerSightline> sightlines = new List<PlayerSightline>();
	
	public void Init()
	{
		characterController = GetComponent(typeof(CharacterController)) as CharacterController;
	}
	
	public IProjectileTarget Shootable
	{
		get
		{
			if (shootable == null)
				shootable = GetComponent(typeof(IProjectileTarget)) as IProjectileTarget;
			return shootable;
		}
		set
		{
			shootable = value;
		}
	}
	
	public IMeleeTarget Hittable
	{
		get
		{
			if (hittable == null)
				hittable = GetComponent(typeof(IMeleeTarget)) as IMeleeTarget;
			return hittable;
		}
		set
		{
			hittable = value;
		}
	}
	
	public Vector3 BodyAimPosition
	{
		get
		{
			CharacterController controller = Controller;
			Vector3 body = controller != null ? controller.bounds.center : transform.position;
			return body + Vector3.up * bodyHeight;
		}
	}
	
	public Vector3 HeadAimPosition
	{
		get
		{
			CharacterController controller = Controller;
			Vector3 head = transform.position;
			if (controller != null)
			{
				Bounds controllerBounds = controller.bounds;
				head = controllerBounds.center;
				head.y = controllerBounds.max.y;
			}
			return head + Vector3.up * headHeight;
		}
	}
	
	// World bounds of the target: its character controller's, else its collider's, else the body aim point.
	public Bounds bounds
	{
		get
		{
			Collider boundingCollider = Controller;
			if (boundingCollider == null)
				boundingCollider = collider;
			
			if (boundingCollider != null)
			{
				Bounds colliderBounds = boundingCollider.bounds;
				if (colliderBounds.size != Vector3.zero)
					return colliderBounds;
			}
			return new Bounds(BodyAimPosition, Vector3.zero);
		}
	}
	
	public void NotifySightline(GameObject viewer, PlayerSightline sightline)
	{
		int index = viewers.IndexOf(viewer);
		if (index < 0)
		{
			viewers.Add(viewer);
			sightlines.Add(sightline);
		}
		else
		{
			sightlines[index] = sightline;
		}
	}
	
	public PlayerSightline GetPlayerSightline(GameObject viewer)
	{
		int index = viewers.IndexOf(viewer);
		return index < 0 ? PlayerSightline.None : sightlines[index];
	}
	
	private CharacterController Controller
	{
		get
		{
			if (!useCharacterController)
				return null;
			if (characterController == null)
				Init();
			return characterController;
		}
	}
}
