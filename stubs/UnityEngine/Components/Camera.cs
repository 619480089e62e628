// Stand-in for the Unity engine: Camera (settings, and the perspective projection between world, viewport and screen).
using System;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public int cullingMask = -1;
		public Color backgroundColor = new Color(0.192f, 0.302f, 0.475f, 0.02f);
		public RenderTexture targetTexture;

		public float aspect { get { return (float)Screen.width / Screen.height; } }

		// The first enabled camera tagged "MainCamera".
		public static Camera mainCamera
		{
			get
			{
				foreach (Object o in FindObjectsOfType(typeof(Camera)))
				{
					Camera c = (Camera)o;
					if (c.enabled && c.gameObject.tag == "MainCamera") return c;
				}
				return null;
			}
		}

		private float TanHalfFov { get { return (float)Math.Tan(fieldOfView * Math.PI / 360.0); } }

		// Viewport x, y in 0..1; the ray starts on the near plane.
		public Ray ViewportPointToRay(Vector3 position)
		{
			float t = TanHalfFov;
			Vector3 local = new Vector3((position.x * 2f - 1f) * t * aspect, (position.y * 2f - 1f) * t, 1f);
			Vector3 dir = transform.right * local.x + transform.up * local.y + transform.forward * local.z;
			return new Ray(transform.position + dir * nearClipPlane, dir);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return ViewportPointToRay(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));
		}

		// Pixels from the bottom left; z is the distance in front of the camera.
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 d = position - transform.position;
			float z = Vector3.Dot(d, transform.forward);
			float t = TanHalfFov;
			float vx = Vector3.Dot(d, transform.right) / (z * t * aspect);
			float vy = Vector3.Dot(d, transform.up) / (z * t);
			return new Vector3((vx + 1f) * 0.5f * Screen.width, (vy + 1f) * 0.5f * Screen.height, z);
		}
	}
}
