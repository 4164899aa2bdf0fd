// Stand-in for the Unity engine's objects: game objects, components, the transform hierarchy and
// the messages the engine sends (Awake and OnEnable on activation; Start and Update are sent by the
// program that plays the engine's part, through SendMessage).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	[AttributeUsage (AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	public class Object
	{
		public string name { get; set; }

		bool destroyed;

		public static implicit operator bool (Object o) => !ReferenceEquals (o, null) && !o.destroyed;

		/// <summary>
		/// From now on the object tests false, as a destroyed object does.
		/// </summary>
		public static void Destroy (Object obj)
		{
			if (!ReferenceEquals (obj, null)) obj.destroyed = true;
		}

		/// <summary>
		/// Copies the game object with its children and components; references inside the copy point at the copy.
		/// </summary>
		public static T Instantiate<T> (T original, Transform parent = null) where T : Object
		{
			var copies = new Dictionary<Object, Object> ();
			GameObject copy = (original as GameObject ?? ((Component)(Object)original).gameObject).CloneTree (copies);
			foreach (Component component in copies.Values.OfType<Component> ()) {
				foreach (FieldInfo field in Fields (component.GetType ())) {
					object value = field.GetValue (component);
					if (value is Object o && copies.TryGetValue (o, out Object mapped)) {
						field.SetValue (component, mapped);
					} else if (value is Object[] array) {
						var copied = (Object[])array.Clone ();
						for (int i = 0; i < copied.Length; i++)
							if (copied[i] != null && copies.TryGetValue (copied[i], out mapped)) copied[i] = mapped;
						field.SetValue (component, copied);
					}
				}
			}
			copy.transform.SetParent (parent);
			copy.SendActivation ();
			return (T)copies[original];
		}

		static IEnumerable<FieldInfo> Fields (Type type)
		{
			for (; type != typeof (Component); type = type.BaseType)
				foreach (FieldInfo field in type.GetFields (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					yield return field;
		}

		internal Object Copy () => (Object)MemberwiseClone ();
	}

	public sealed class GameObject : Object
	{
		List<Component> components = new List<Component> ();
		bool awake;

		public GameObject (string name = null)
		{
			this.name = name;
			AddComponent<Transform> ();
		}

		public Transform transform { get; private set; }

		public bool activeSelf { get; private set; } = true;

		public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public T AddComponent<T> () where T : Component, new()
		{
			var component = new T { gameObject = this };
			if (component is Transform t) {
				if (transform != null) {
					components.Remove (transform);
					t.Adopt (transform);
				}
				transform = t;
			}
			components.Add (component);
			return component;
		}

		public T GetComponent<T> () => components.OfType<T> ().FirstOrDefault ();

		public T[] GetComponents<T> () => components.OfType<T> ().ToArray ();

		public void SetActive (bool value)
		{
			bool wasActive = activeInHierarchy;
			activeSelf = value;
			if (!wasActive && activeInHierarchy) SendActivation ();
		}

		/// <summary>
		/// Calls the named method, public or not, on each MonoBehaviour of this object that has it.
		/// </summary>
		public void SendMessage (string methodName)
		{
			foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour> ())
				behaviour.GetType ().GetMethod (methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
					?.Invoke (behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
		}

		// Awake the first time an object turns active, then OnEnable, through the active part of the tree.
		internal void SendActivation ()
		{
			if (!activeInHierarchy) return;
			if (!awake) {
				awake = true;
				SendMessage ("Awake");
			}
			SendMessage ("OnEnable");
			foreach (Transform child in transform.children.ToArray ()) child.gameObject.SendActivation ();
		}

		internal GameObject CloneTree (Dictionary<Object, Object> copies)
		{
			var clone = (GameObject)Copy ();
			clone.awake = false;
			clone.components = components.Select (c => {
				var copy = (Component)c.Copy ();
				copy.gameObject = clone;
				copies[c] = copy;
				return copy;
			}).ToList ();
			copies[this] = clone;
			clone.transform = (Transform)copies[transform];
			clone.transform.children = new List<Transform> ();
			foreach (Transform child in transform.children)
				child.gameObject.CloneTree (copies).transform.SetParent (clone.transform);
			return clone;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform => gameObject.transform;

		public T GetComponent<T> () => gameObject.GetComponent<T> ();

		public T GetComponentInParent<T> ()
		{
			for (Transform t = transform; t != null; t = t.parent) {
				T found = t.GetComponent<T> ();
				if (found != null) return found;
			}
			return default;
		}
	}

	public class Behaviour : Component
	{
	}

	public class MonoBehaviour : Behaviour
	{
	}

	public class Transform : Component
	{
		internal List<Transform> children = new List<Transform> ();

		public Vector3 position { get; set; }

		public Quaternion rotation { get; set; } = Quaternion.identity;

		public Transform parent { get; private set; }

		public int childCount => children.Count;

		public Transform GetChild (int index) => children[index];

		public Transform Find (string n) => children.FirstOrDefault (c => c.gameObject.name == n);

		public void SetParent (Transform newParent)
		{
			parent?.children.Remove (this);
			parent = newParent;
			parent?.children.Add (this);
		}

		internal void Adopt (Transform old)
		{
			(position, rotation, children, parent) = (old.position, old.rotation, old.children, old.parent);
			foreach (Transform child in children) child.parent = this;
			if (parent != null) parent.children[parent.children.IndexOf (old)] = this;
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta { get; set; }
	}

	public static class Time
	{
		public static float time { get; set; }
		public static float deltaTime { get; set; }
	}

	public static class Screen
	{
		public static int width { get; set; } = 1080;

		public static int height { get; set; } = 1920;
	}

	public static class PlayerPrefs
	{
		static readonly Dictionary<string, int> ints = new Dictionary<string, int> ();

		public static int GetInt (string key, int defaultValue = 0) => ints.TryGetValue (key, out int value) ? value : defaultValue;

		public static void SetInt (string key, int value) => ints[key] = value;

		public static void DeleteAll () => ints.Clear ();
	}

	public class Animator : Behaviour
	{
		int stateHash;
		float normalizedTime;

		public float speed { get; set; } = 1;

		public static int StringToHash (string name) => name.Aggregate (17, (hash, c) => hash * 31 + c);

		public void Play (int stateNameHash, int layer, float normalizedTime)
		{
			stateHash = stateNameHash;
			this.normalizedTime = normalizedTime;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo (int layerIndex) => new AnimatorStateInfo { shortNameHash = stateHash, normalizedTime = normalizedTime };
	}

	public struct AnimatorStateInfo
	{
		public int shortNameHash;
		public float normalizedTime;
	}

	public class Sprite : Object
	{
	}

	public class TextAsset : Object
	{
		public TextAsset (byte[] bytes)
		{
			this.bytes = bytes;
		}

		public byte[] bytes { get; }
	}
}

namespace UnityEngine.UI
{
	public class Text : MonoBehaviour
	{
		public string text { get; set; }
	}

	public class Image : MonoBehaviour
	{
		public Sprite sprite { get; set; }
	}
}

namespace UnityEngine.EventSystems
{
	public class PointerEventData
	{
		public Vector2 delta { get; set; }
	}

	public interface IDragHandler
	{
		void OnDrag (PointerEventData eventData);
	}

	public interface IEndDragHandler
	{
		void OnEndDrag (PointerEventData eventData);
	}
}
