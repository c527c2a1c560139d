// Stand-in for UnityEngine.Events and UnityEngine.EventSystems: UnityEvent with runtime listeners,
// pointer event data and the handler interfaces the scripts implement.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	/// <summary>A listener set in the scene: a method of an object, called by name.</summary>
	[Serializable]
	public class PersistentCall
	{
		public Object target;
		public string methodName;
		public string argument;
	}

	/// <summary>Listeners set in the scene (persistent: Instantiate copies them, aimed at the copy) and
	/// listeners added at run time (Instantiate gives a copy none of them).</summary>
	[Serializable]
	public abstract class UnityEventBase
	{
		[NonSerialized] internal List<Delegate> listeners = new List<Delegate>();
		[SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

		/// <summary>Wires the event to a method of an object, as the inspector does in a scene.</summary>
		public void AddPersistentListener(Object target, string methodName)
		{
			m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName });
		}

		/// <summary>Wires the event to a method taking one fixed argument (an int, float, bool,
		/// string or enum), which it is called with whatever the event carries.</summary>
		public void AddPersistentListener(Object target, string methodName, string argument)
		{
			m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument });
		}


		protected void InvokePersistent(object argument)
		{
			foreach (PersistentCall call in m_PersistentCalls.ToArray())
			{
				if (call.target == null) continue;
				System.Reflection.MethodInfo m = FindMethod(call.target.GetType(), call.methodName, argument, call.argument != null);
				if (m == null) { Debug.LogError("Missing method " + call.methodName + " on " + call.target.name); continue; }
				object given = argument;
				if (call.argument != null)
				{
					Type p = m.GetParameters()[0].ParameterType;
					given = p.IsEnum ? Enum.Parse(p, call.argument) : Convert.ChangeType(call.argument, p, System.Globalization.CultureInfo.InvariantCulture);
				}
				Run(() => m.Invoke(call.target, m.GetParameters().Length == 0 ? null : new[] { given }));
			}
		}

		/// <summary>The method taking nothing or what the event carries; with a fixed argument, the one taking one parameter.</summary>
		static System.Reflection.MethodInfo FindMethod(Type type, string name, object argument, bool fixedArgument)
		{
			foreach (System.Reflection.MethodInfo m in type.GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
			{
				if (m.Name != name) continue;
				System.Reflection.ParameterInfo[] ps = m.GetParameters();
				if (fixedArgument ? ps.Length == 1 : ps.Length == 0 || (ps.Length == 1 && argument != null && ps[0].ParameterType.IsInstanceOfType(argument))) return m;
			}
			return null;
		}

		protected List<Delegate> Listeners() { lock (this) return new List<Delegate>(listeners ?? (listeners = new List<Delegate>())); }
		protected void Add(Delegate d) { lock (this) (listeners ?? (listeners = new List<Delegate>())).Add(d); }
		protected void Remove(Delegate d) { lock (this) if (listeners != null) listeners.Remove(d); }
		public void RemoveAllListeners() { lock (this) if (listeners != null) listeners.Clear(); }
		public int GetListenerCount() { lock (this) return listeners == null ? 0 : listeners.Count; }

		protected static void Run(Action call)
		{
			try { call(); }
			catch (System.Reflection.TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
			catch (Exception ex) { Debug.LogException(ex); }
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { Add(call); }
		public void RemoveListener(UnityAction call) { Remove(call); }
		public void Invoke() { InvokePersistent(null); foreach (Delegate d in Listeners()) Run(() => ((UnityAction)d)()); }
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { Add(call); }
		public void RemoveListener(UnityAction<T0> call) { Remove(call); }
		public void Invoke(T0 arg0) { InvokePersistent(arg0); foreach (Delegate d in Listeners()) Run(() => ((UnityAction<T0>)d)(arg0)); }
	}

	[Serializable]
	public abstract class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) { Add(call); }
		public void RemoveListener(UnityAction<T0, T1> call) { Remove(call); }
		public void Invoke(T0 arg0, T1 arg1) { InvokePersistent(null); foreach (Delegate d in Listeners()) Run(() => ((UnityAction<T0, T1>)d)(arg0, arg1)); }
	}
}

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	public class EventSystem : UIBehaviour
	{
		public static EventSystem current { get; set; }
		public GameObject currentSelectedGameObject { get; private set; }
		public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
		/// <summary>
		/// Always false here, for any pointer; Unity's reports whether the pointer is over an
		/// object that receives UI events.
		/// </summary>
		public bool IsPointerOverGameObject() { return false; }
		public bool IsPointerOverGameObject(int pointerId) { return false; }
	}

	public class BaseEventData
	{
		/// <summary>
		/// The event system passed in is not kept here; Unity's BaseEventData holds on to it.
		/// </summary>
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left, Right, Middle }

		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public int pointerId { get; set; }
		public InputButton button { get; set; }
		public GameObject pointerPress { get; set; }
	}

	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
	public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
	public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
}
