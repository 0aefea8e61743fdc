// Stand-in for the game engine's world objects: an orthographic Camera, box colliders hit by Physics.Raycast,
// renderers, TextMesh and an Animator that records the state it was told to play. Nothing is drawn.
using System.Linq;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		public float orthographicSize = 5f;
		public float nearClipPlane = 0.3f;

		public static Camera main
		{
			get
			{
				GameObject go = GameObject.FindGameObjectWithTag("MainCamera");
				return go == null ? null : go.GetComponent<Camera>();
			}
		}

		public float aspect { get { return (float)Screen.width / Screen.height; } }

		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			float unit = orthographicSize / (Screen.height / 2f);
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x - Screen.width / 2f) * unit, c.y + (p.y - Screen.height / 2f) * unit, c.z + p.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 w)
		{
			float unit = orthographicSize / (Screen.height / 2f);
			Vector3 c = transform.position;
			return new Vector3((w.x - c.x) / unit + Screen.width / 2f, (w.y - c.y) / unit + Screen.height / 2f, w.z - c.z);
		}

		public Ray ScreenPointToRay(Vector3 p) { return new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane))); }
	}

	public struct Ray
	{
		public Vector3 origin;
		public Ray(Vector3 origin) { this.origin = origin; }
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public Collider collider;
	}

	public class Collider : Component
	{
		public bool enabled = true;
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
	}

	public static class Physics
	{
		/// <summary>A ray along +z against the active box colliders: the nearest one whose x/y extent holds the ray.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			float best = float.MaxValue;
			foreach (BoxCollider box in Engine.AllComponents().OfType<BoxCollider>())
			{
				if (!box.enabled || !box.gameObject.activeInHierarchy) continue;
				Vector3 s = box.transform.localScale;
				Vector3 c = box.transform.position + box.center;
				float hx = box.size.x * s.x / 2, hy = box.size.y * s.y / 2;
				// Unlike Unity, the box is treated as axis-aligned, ignoring rotation, and the
				// ray's direction is fixed at +z; a ray starting past the box's near face gets
				// distance 0.
				float d = c.z - box.size.z * s.z / 2 - ray.origin.z;
				if (d < 0) d = 0;
				if (ray.origin.x < c.x - hx || ray.origin.x > c.x + hx || ray.origin.y < c.y - hy || ray.origin.y > c.y + hy) continue;
				if (d > maxDistance || d >= best) continue;
				best = d;
				hitInfo = new RaycastHit { collider = box, point = new Vector3(ray.origin.x, ray.origin.y, ray.origin.z + d) };
			}
			return hitInfo.collider != null;
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material material = new Material();
	}

	public class MeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class TextMesh : Component
	{
		public string text = "";
	}

	public struct AnimatorStateInfo
	{
		internal string state;
		public bool IsName(string name) { return state == name; }
	}

	public class Animator : Behaviour
	{
		string state = "";

		/// <summary>
		/// Layer and normalizedTime are ignored; only the state name is recorded, with no
		/// transition or timing.
		/// </summary>
		public void Play(string stateName, int layer, float normalizedTime) { state = stateName; }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { state = state }; }
	}
}
