// Stand-in for Unity's animation and physics messages: Animation and Animator record the states
// played (nothing moves), AnimatorClipInfo, and the Collision and Collider a physics message carries
// (there is no physics engine: a test or the host sends OnCollisionEnter or OnTriggerEnter itself;
// Physics.Raycast meets colliders as boxes).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animation : Behaviour
	{
		readonly List<string> played = new List<string>();
		public bool isPlaying { get; private set; }
		public List<string> Played() { lock (played) return new List<string>(played); }
		public bool Play() { isPlaying = true; return true; }
		public bool Play(string animation) { lock (played) played.Add(animation); isPlaying = true; return true; }
		public void Stop() { isPlaying = false; }
	}

	public struct AnimatorClipInfo
	{
		public AnimationClip clip { get; internal set; }
	}

	public class AnimationClip : Object
	{
		public float length { get; set; }
	}

	public class Animator : Behaviour
	{
		readonly List<string> played = new List<string>();
		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

		public List<string> Played() { lock (played) return new List<string>(played); }

		public void Play(string stateName) { Play(stateName, -1, 0f); }
		public void Play(string stateName, int layer) { Play(stateName, layer, 0f); }
		public void Play(string stateName, int layer, float normalizedTime) { lock (played) played.Add(stateName); }

		public void SetFloat(string name, float value) { parameters[name] = value; }
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		/// <summary>The collider's box in the world: the object's unit box, scaled, as a default box collider's.</summary>
		internal Bounds Box() { return new Bounds(transform.position, transform.lossyScale); }
	}

	public struct Ray
	{
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
		public Vector3 origin { get; private set; }
		public Vector3 direction { get; private set; }
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}

	/// <summary>No physics engine: a ray (the cameras here look along z) meets the nearest enabled
	/// collider of an active object whose box holds the ray's x and y ahead of its origin.</summary>
	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			float nearest = float.MaxValue;
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
			{
				Bounds box = c.Box();
				if (!c.enabled || box.max.z < ray.origin.z || ray.origin.x < box.min.x || ray.origin.x > box.max.x || ray.origin.y < box.min.y || ray.origin.y > box.max.y) continue;
				if (box.min.z - ray.origin.z < nearest) { nearest = box.min.z - ray.origin.z; hitInfo.collider = c; }
			}
			return hitInfo.collider != null;
		}
	}

	public class BoxCollider : Collider { }

	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
	}

	public struct ContactPoint
	{
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
	}

	/// <summary>What OnCollisionEnter receives: the other object and the contact, with its normal
	/// (up unless given).</summary>
	public class Collision
	{
		public Collision() : this(null) { }
		public Collision(GameObject other) : this(other, Vector3.up) { }
		public Collision(GameObject other, Vector3 normal) { gameObject = other; contacts = new[] { new ContactPoint { normal = normal } }; }
		public GameObject gameObject { get; private set; }
		public ContactPoint[] contacts { get; private set; }
		public Transform transform { get { return gameObject == null ? null : gameObject.transform; } }
		public Collider collider { get { return gameObject == null ? null : gameObject.GetComponent<Collider>(); } }
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

		public static ScriptableObject CreateInstance(System.Type type)
		{
			ScriptableObject o = (ScriptableObject)System.Activator.CreateInstance(type, true);
			o.name = type.Name;
			return o;
		}
	}
}

namespace UnityEngine.Assertions
{
	/// <summary>Unity's assertions: a failed one is logged, as in a player build with asserts on.</summary>
	public static class Assert
	{
		public static void IsTrue(bool condition, string message = null) { if (!condition) Debug.LogError("Assertion failed. " + message); }
		public static void IsNull(object value, string message = null) { IsTrue(value == null || (value is Object o && !o), message); }
		public static void AreEqual<T>(T expected, T actual, string message = null) { IsTrue(EqualityComparer<T>.Default.Equals(expected, actual), message); }
	}
}
