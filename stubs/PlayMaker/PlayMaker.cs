// Stand-in for PlayMaker: FsmStateAction, Fsm, PlayMakerFSM, the Fsm variable types and the action
// attributes. The state graph of a scene is not written: Fsm.EnterState enters a state holding the
// given actions (its events and variables filled as the graph would), and the events that are sent
// or broadcast are recorded on each Fsm, where the host and the tests read or wait for them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	public enum UIHint { None, TextArea, Behaviour, Script, Method, Coroutine, Animation, Tag, Layer, Description, Variable, ScriptComponent, Comment, NamedColor, NamedTexture, FsmName, FsmEvent, FsmFloat, FsmInt, FsmBool, FsmString, FsmGameObject }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActionCategoryAttribute : Attribute
	{
		public ActionCategoryAttribute(string category) { Category = category; }
		public string Category { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class UIHintAttribute : Attribute { public UIHintAttribute(UIHint hint) { Hint = hint; } public UIHint Hint { get; private set; } }

	[AttributeUsage(AttributeTargets.All)]
	public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string text) { Text = text; } public string Text { get; private set; } }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RequiredFieldAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class CheckForComponentAttribute : Attribute { public CheckForComponentAttribute(Type type) { } }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HasFloatSliderAttribute : Attribute { public HasFloatSliderAttribute(float min, float max) { } }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class TitleAttribute : Attribute { public TitleAttribute(string text) { } }

	public abstract class NamedVariable
	{
		public string Name { get; set; }
		public abstract object RawValue { get; set; }
	}

	public class FsmString : NamedVariable
	{
		public string Value { get; set; } = string.Empty;
		public override object RawValue { get { return Value; } set { Value = value == null ? null : value.ToString(); } }
		public static implicit operator FsmString(string value) { return new FsmString { Value = value }; }
		public override string ToString() { return Value; }
	}

	public class FsmInt : NamedVariable
	{
		public int Value { get; set; }
		public override object RawValue { get { return Value; } set { Value = Convert.ToInt32(value); } }
		public static implicit operator FsmInt(int value) { return new FsmInt { Value = value }; }
		public override string ToString() { return Value.ToString(); }
	}

	public class FsmFloat : NamedVariable
	{
		public float Value { get; set; }
		public override object RawValue { get { return Value; } set { Value = Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture); } }
		public static implicit operator FsmFloat(float value) { return new FsmFloat { Value = value }; }
		public override string ToString() { return Value.ToString(System.Globalization.CultureInfo.InvariantCulture); }
	}

	public class FsmBool : NamedVariable
	{
		public bool Value { get; set; }
		public override object RawValue { get { return Value; } set { Value = Convert.ToBoolean(value); } }
		public static implicit operator FsmBool(bool value) { return new FsmBool { Value = value }; }
		public override string ToString() { return Value.ToString(); }
	}

	public class FsmColor : NamedVariable
	{
		public Color Value { get; set; }
		public override object RawValue { get { return Value; } set { Value = (Color)value; } }
		public override string ToString() { return Value.ToString(); }
	}

	public class FsmGameObject : NamedVariable
	{
		public GameObject Value { get; set; }
		public override object RawValue { get { return Value; } set { Value = (GameObject)value; } }
		public static implicit operator FsmGameObject(GameObject value) { return new FsmGameObject { Value = value }; }
		public override string ToString() { return Value == null ? "None" : Value.name; }
	}

	public class FsmObject : NamedVariable
	{
		public UnityEngine.Object Value { get; set; }
		public override object RawValue { get { return Value; } set { Value = (UnityEngine.Object)value; } }
		public override string ToString() { return Value == null ? "None" : Value.name; }
	}

	public enum OwnerDefaultOption { UseOwner, SpecifyGameObject }

	public class FsmOwnerDefault
	{
		public OwnerDefaultOption OwnerOption { get; set; }
		public FsmGameObject GameObject { get; set; } = new FsmGameObject();
		public override string ToString() { return OwnerOption == OwnerDefaultOption.UseOwner ? "Owner" : GameObject.ToString(); }
	}

	public class FsmEvent
	{
		public FsmEvent(string name) { Name = name; }
		public string Name { get; private set; }
		public static FsmEvent Finished { get; } = new FsmEvent("FINISHED");
		public override string ToString() { return Name; }
	}

	public class FsmState
	{
		internal FsmState(Fsm fsm, FsmStateAction[] actions) { Fsm = fsm; Actions = actions; }
		public Fsm Fsm { get; private set; }
		public FsmStateAction[] Actions { get; private set; }
		public string Name { get; set; } = "State";
		public bool Active { get; internal set; }
	}

	public abstract class FsmStateAction
	{
		public Fsm Fsm { get; set; }
		public GameObject Owner { get; set; }
		public FsmState State { get; set; }
		public bool Enabled { get; set; } = true;
		public bool Finished { get; private set; }
		public string Name { get; set; }

		public virtual void Reset() { }
		public virtual void Awake() { }
		public virtual void OnEnter() { }
		public virtual void OnUpdate() { }
		public virtual void OnExit() { }

		/// <summary>Ends the action; when every action of the state has finished the state sends FINISHED.</summary>
		public void Finish()
		{
			Finished = true;
			if (Fsm != null && State != null && State.Actions.All(a => a.Finished)) Fsm.Event(FsmEvent.Finished);
		}

		internal void Begin() { Finished = false; }

		public static T FindObjectOfType<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }
	}

	/// <summary>A state machine. Event() records the event the state sends (and leaves the state, as its
	/// transition would); BroadcastEvent() records it on every PlayMakerFSM in the scene.</summary>
	public class Fsm
	{
		readonly List<string> events = new List<string>();
		FsmState active;

		public Fsm() { }
		internal Fsm(PlayMakerFSM owner) { Owner = owner; }

		public PlayMakerFSM Owner { get; private set; }
		public GameObject GameObject { get { return Owner == null ? null : Owner.gameObject; } }
		public string Name { get; set; } = "FSM";

		/// <summary>Every event this FSM has received, oldest first.</summary>
		public List<string> Events() { lock (events) return new List<string>(events); }
		public string LastEvent() { lock (events) return events.Count == 0 ? null : events[events.Count - 1]; }

		internal void Receive(string name) { lock (events) events.Add(name); }

		public void Event(FsmEvent fsmEvent)
		{
			if (fsmEvent == null) return;
			Event(fsmEvent.Name);
		}

		public void Event(string eventName)
		{
			if (string.IsNullOrEmpty(eventName)) return;
			Receive(eventName);
			// Any named event ends the active state here, even one the state has no transition
			// for; in PlayMaker, an event with no matching transition leaves the state running.
			FsmState leaving = active;
			active = null;
			if (leaving != null)
			{
				leaving.Active = false;
				foreach (FsmStateAction a in leaving.Actions) a.OnExit();
			}
		}

		public void BroadcastEvent(string eventName) { BroadcastEvent(eventName, false); }

		public void BroadcastEvent(string eventName, bool excludeSelf)
		{
			// Receivers only record the event and stay in their active state, unlike PlayMaker,
			// where a broadcast event can make each receiving FSM take its transition.
			foreach (PlayMakerFSM fsm in PlayMakerFSM.FsmList) if (!(excludeSelf && fsm.Fsm == this)) fsm.Fsm.Receive(eventName);
		}

		public void BroadcastEvent(FsmEvent fsmEvent) { if (fsmEvent != null) BroadcastEvent(fsmEvent.Name); }

		public GameObject GetOwnerDefaultTarget(FsmOwnerDefault ownerDefault)
		{
			if (ownerDefault == null) return null;
			return ownerDefault.OwnerOption == OwnerDefaultOption.UseOwner ? GameObject : ownerDefault.GameObject.Value;
		}

		/// <summary>Enters a state holding these actions: their unset Fsm variables are made, each FsmEvent
		/// field gets the event named after it, and OnEnter runs; the actions' OnUpdate then runs each frame.</summary>
		public FsmState EnterState(params FsmStateAction[] actions)
		{
			FsmState state = new FsmState(this, actions);
			foreach (FsmStateAction a in actions)
			{
				a.Fsm = this;
				a.Owner = GameObject;
				a.State = state;
				a.Begin();
				Fill(a);
			}
			active = state;
			state.Active = true;
			foreach (FsmStateAction a in actions)
			{
				if (active != state) break;
				try { a.OnEnter(); }
				catch (Exception ex) { Debug.LogException(ex); }
			}
			return state;
		}

		internal void Update()
		{
			FsmState state = active;
			if (state == null) return;
			foreach (FsmStateAction a in state.Actions) if (!a.Finished && a.Enabled && active == state) a.OnUpdate();
		}

		static void Fill(FsmStateAction action)
		{
			foreach (FieldInfo f in Variables(action.GetType()))
			{
				if (f.GetValue(action) != null) continue;
				object v = f.FieldType == typeof(FsmEvent) ? new FsmEvent(f.Name) : Activator.CreateInstance(f.FieldType);
				if (v is NamedVariable nv) nv.Name = f.Name;
				f.SetValue(action, v);
			}
		}

		/// <summary>The public fields of an action that PlayMaker shows: Fsm variables, FsmOwnerDefault and FsmEvent.</summary>
		public static IEnumerable<FieldInfo> Variables(Type actionType)
		{
			return actionType.GetFields(BindingFlags.Instance | BindingFlags.Public)
				.Where(f => typeof(NamedVariable).IsAssignableFrom(f.FieldType) || f.FieldType == typeof(FsmEvent) || f.FieldType == typeof(FsmOwnerDefault));
		}

		/// <summary>Waits, running frames, until this FSM receives an event after the given count; returns it, or null on timeout.</summary>
		public string WaitForEvent(int afterCount, double timeoutSeconds = 10)
		{
			string found = null;
			Engine.RunUntil(() =>
			{
				List<string> e = Events();
				if (e.Count > afterCount) found = e[afterCount];
				return found != null;
			}, timeoutSeconds);
			return found;
		}
	}

	public class FsmVariables
	{
		readonly Dictionary<string, NamedVariable> vars = new Dictionary<string, NamedVariable>();
		T Get<T>(string name) where T : NamedVariable, new() { lock (vars) { if (!vars.TryGetValue(name, out NamedVariable v)) vars[name] = v = new T { Name = name }; return (T)v; } }
	}
}

/// <summary>The PlayMaker component: holds one Fsm, runs its active state's OnUpdate each frame.</summary>
public class PlayMakerFSM : MonoBehaviour
{
	static readonly List<PlayMakerFSM> all = new List<PlayMakerFSM>();
	HutongGames.PlayMaker.Fsm fsm;

	public HutongGames.PlayMaker.Fsm Fsm { get { return fsm ?? (fsm = new HutongGames.PlayMaker.Fsm(this)); } }
	public string FsmName { get { return Fsm.Name; } set { Fsm.Name = value; } }
	public HutongGames.PlayMaker.FsmVariables FsmVariables { get; } = new HutongGames.PlayMaker.FsmVariables();

	/// <summary>The live PlayMakerFSM components of the scene.</summary>
	public static List<PlayMakerFSM> FsmList { get { lock (all) { all.RemoveAll(f => f == null); return new List<PlayMakerFSM>(all); } } }

	void Awake() { lock (all) all.Add(this); }
	void OnDestroy() { lock (all) all.Remove(this); }
	void Update() { Fsm.Update(); }


	public static void BroadcastEvent(string eventName)
	{
		foreach (PlayMakerFSM f in FsmList) f.Fsm.Receive(eventName);
	}
}
