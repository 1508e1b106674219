// Stand-in for the Unity engine (UnityEngine.Camera): perspective and orthographic projection between world and screen (Screen.width/height, origin bottom left).
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float depth;
		public RenderTexture targetTexture;

		float m_Aspect = -1f;

		// The first enabled camera tagged MainCamera on an active object.
		public static Camera main
		{
			get
			{
				foreach (Camera c in FindObjectsOfType<Camera>()) {
					if (c.CompareTag("MainCamera")) return c;
				}
				return null;
			}
		}

		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }

		// Width over height of the screen unless set.
		public float aspect
		{
			get { return m_Aspect > 0f ? m_Aspect : (float)pixelWidth / pixelHeight; }
			set { m_Aspect = value; }
		}

		public void ResetAspect() { m_Aspect = -1f; }

		// Half the view's width and height at one unit in front of a perspective camera, or in world units for an orthographic one.
		Vector2 HalfView()
		{
			float h = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
			return new Vector2(h * aspect, h);
		}

		// z is the distance in front of the camera.
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Vector2 half = HalfView();
			float d = orthographic ? 1f : l.z;
			return new Vector3((l.x / (d * half.x) + 1f) * 0.5f * pixelWidth, (l.y / (d * half.y) + 1f) * 0.5f * pixelHeight, l.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Vector2 half = HalfView();
			float d = orthographic ? 1f : position.z;
			Vector3 l = new Vector3((position.x / pixelWidth * 2f - 1f) * half.x * d, (position.y / pixelHeight * 2f - 1f) * half.y * d, position.z);
			return transform.position + transform.rotation * l;
		}

		// From the near plane, through the screen point.
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 direction = orthographic ? transform.rotation * Vector3.forward : origin - transform.position;
			return new Ray(origin, direction);
		}
	}
}
