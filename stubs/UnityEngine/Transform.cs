// Stand-in for the game engine's Transform: hierarchy and positions (a parent's offset is added; no rotation or scale maths).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Keeps a parent link and a child list per transform; position, Find and the component lookups
	/// all walk that tree.
	/// </summary>
	public enum Space { World, Self }

	public class Transform : Component, IEnumerable
	{
		[System.NonSerialized] internal Transform parentT;
		[System.NonSerialized] internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent { get { return parentT; } set { SetParent(value, true); } }
		public Transform root { get { return parentT == null ? this : parentT.root; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

		public Vector3 position
		{
			get { return parentT == null ? localPosition : parentT.position + localPosition; }
			set { localPosition = parentT == null ? value : value - parentT.position; }
		}

		/// <summary>
		/// This is always (0,0,1) in this stub, whereas Unity's forward turns with the rotation.
		/// </summary>
		public Vector3 forward { get { return new Vector3(0, 0, 1); } }
		public Quaternion rotation { get { return localRotation; } set { localRotation = value; } }

		public void SetParent(Transform newParent) { SetParent(newParent, true); }

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			Vector3 world = position;
			bool was = gameObject.activeInHierarchy;
			if (parentT != null) parentT.children.Remove(this);
			parentT = newParent;
			if (newParent != null) newParent.children.Add(this);
			if (worldPositionStays) position = world;
			Engine.ActiveChanged(gameObject, was);
		}

		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				t = t.children.FirstOrDefault(c => c.gameObject.name == part && !c.destroyed);
				if (t == null) return null;
			}
			return t;
		}

		public Vector3 InverseTransformPoint(Vector3 point) { return point - position; }

		public void Translate(Vector3 translation) { Translate(translation, Space.Self); }
		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }
		/// <summary>
		/// This stub ignores relativeTo and the rotation, whereas Unity's Space.Self moves along
		/// the object's local axes.
		/// </summary>
		public void Translate(Vector3 translation, Space relativeTo) { position = position + translation; }

		public T GetComponentInChildren<T>()
		{
			T own = gameObject.GetComponent<T>();
			if (own != null) return own;
			foreach (Transform child in children)
			{
				if (!child.gameObject.activeInHierarchy) continue;
				T found = child.GetComponentInChildren<T>();
				if (found != null) return found;
			}
			return default(T);
		}

		public new T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

		public new Component GetComponentInParent(System.Type type)
		{
			for (Transform t = this; t != null; t = t.parentT)
			{
				Component found = t.gameObject.GetComponent(type);
				if (found != null) return found;
			}
			return null;
		}
	}
}
