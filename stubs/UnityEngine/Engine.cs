// Stand-in for the game engine's player loop: object registry, life cycle, frames, coroutines, Invoke, Destroy and scene loading.
// The host (and tests) drive it: Engine.Build wraps scene and prefab construction, Engine.Frame turns one frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
	public static partial class Engine
	{
		static long serialCounter;
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		static readonly List<Object> pendingDestroy = new List<Object>();
		static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
		static int building;
		static string pendingScene;
		internal static string activeScene = "";

		/// <summary>Per-frame work of stand-ins that the engine runs itself (tweens).</summary>
		public static event Action FrameTick;

		class InvokeEntry { public MonoBehaviour target; public string method; public float due; public float repeat; }

		internal static long NextSerial() { return System.Threading.Interlocked.Increment(ref serialCounter); }

		internal static void Register(GameObject go) { objects.Add(go); }

		internal static IEnumerable<GameObject> AllObjects() { return objects.Where(g => !g.destroyed).ToList(); }

		/// <summary>The objects without a parent, prefab templates left out, in creation order.</summary>
		public static IEnumerable<GameObject> Roots() { return AllObjects().Where(g => g.transform.parent == null && !g.isTemplate).ToList(); }

		internal static IEnumerable<Component> AllComponents() { return AllObjects().SelectMany(g => g.components).Where(c => !c.destroyed).ToList(); }

		/// <summary>Registers the builder of a scene that SceneManager.LoadScene calls.</summary>
		public static void RegisterScene(string name, Action builder) { sceneBuilders[name] = builder; }

		/// <summary>Clears every object, coroutine and pending call: a fresh engine for the next run.</summary>
		public static void Reset()
		{
			foreach (GameObject go in objects)
			{
				go.destroyed = true;
				foreach (Component c in go.components) c.destroyed = true;
			}
			objects.Clear(); coroutines.Clear(); invokes.Clear(); pendingDestroy.Clear();
			pendingScene = null; activeScene = ""; building = 0; FrameTick = null;
			Time.Reset(); Input.Reset(); Resources.Clear(); Application.ClearQuit();
		}

		/// <summary>Runs build (a scene or prefab construction) without life-cycle calls, then wakes what became active.</summary>
		public static void Build(Action build)
		{
			building++;
			try { build(); }
			finally { building--; }
			if (building == 0)
				foreach (GameObject go in AllObjects().Where(g => g.transform.parent == null).ToList()) Activate(go);
		}

		/// <summary>Turns a built object into a prefab template: never active, only copied by Instantiate.</summary>
		public static GameObject MakeTemplate(GameObject go)
		{
			go.isTemplate = true;
			return go;
		}

		public static void LoadScene(string name)
		{
			pendingScene = name;
		}

		static void BuildScene(string name)
		{
			foreach (GameObject go in AllObjects().Where(g => g.transform.parent == null && !g.keep && !g.isTemplate).ToList()) DestroyNow(go);
			activeScene = name;
			Build(sceneBuilders[name]);
		}

		/// <summary>One frame: Start, Update, Invoke, coroutines, tweens, then Destroy and scene loads.</summary>
		public static void Frame(float deltaTime)
		{
			if (pendingScene != null)
			{
				string name = pendingScene;
				pendingScene = null;
				BuildScene(name);
			}
			Time.Advance(deltaTime);
			foreach (Behaviour b in Behaviours())
			{
				if (b.started || !b.isActiveAndEnabled) continue;
				b.started = true;
				Call(b, "Start");
			}
			foreach (Behaviour b in Behaviours().Where(b => b.started))
				if (b.isActiveAndEnabled) Call(b, "Update");
			RunInvokes();
			RunCoroutines();
			FrameTick?.Invoke();
			foreach (Object obj in pendingDestroy.ToList())
			{
				pendingDestroy.Remove(obj);
				DestroyNow(obj);
			}
			Input.EndFrame();
		}

		static List<Behaviour> Behaviours()
		{
			return AllObjects().SelectMany(g => g.components).OfType<Behaviour>().Where(b => !b.destroyed).OrderBy(b => b.serial).ToList();
		}

		/// <summary>Sends OnApplicationPause or OnApplicationFocus to every active behaviour, as the phone does.</summary>
		public static void SendToAll(string method, object arg)
		{
			foreach (Behaviour b in Behaviours().Where(b => b.isActiveAndEnabled)) SendMessageTo(b, method, arg);
		}

		// ---- life cycle ----

		internal static void ComponentAdded(Component c)
		{
			if (building > 0 || !(c is Behaviour b) || !c.gameObject.activeInHierarchy) return;
			Wake(b);
		}

		static void Wake(Behaviour b)
		{
			if (!b.awakeCalled)
			{
				b.awakeCalled = true;
				Call(b, "Awake");
			}
			if (b.enabled && !b.enableCalled && b.gameObject.activeInHierarchy && !b.destroyed)
			{
				b.enableCalled = true;
				Call(b, "OnEnable");
			}
		}

		static void Sleep(Behaviour b)
		{
			if (!b.enableCalled) return;
			b.enableCalled = false;
			// Coroutines stop here even when only the component is disabled, whereas Unity stops
			// them only when the object is deactivated or the behaviour is destroyed.
			StopCoroutines(b);
			Call(b, "OnDisable");
		}

		static void Activate(GameObject go)
		{
			if (!go.activeInHierarchy) return;
			foreach (Behaviour b in go.components.OfType<Behaviour>().ToList()) if (!b.destroyed) Wake(b);
			foreach (Transform child in go.transform.children.ToList()) Activate(child.gameObject);
		}

		static void Deactivate(GameObject go)
		{
			foreach (Behaviour b in go.components.OfType<Behaviour>().ToList()) Sleep(b);
			foreach (Transform child in go.transform.children.ToList()) if (child.gameObject.activeSelf) Deactivate(child.gameObject);
		}

		internal static void ActiveChanged(GameObject go, bool wasActive)
		{
			if (building > 0) return;
			bool now = go.activeInHierarchy;
			if (now && !wasActive) Activate(go);
			else if (!now && wasActive) Deactivate(go);
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (building > 0 || !b.gameObject.activeInHierarchy) return;
			if (b.enabled) Wake(b); else Sleep(b);
		}

		internal static void Destroy(Object obj)
		{
			if (obj is null || obj.destroyed) return;
			pendingDestroy.Add(obj);
		}

		static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			if (obj is GameObject go)
			{
				if (go.activeInHierarchy) Deactivate(go);
				// Destroying sends OnDisable through Deactivate but no OnDestroy message, which
				// Unity sends to each behaviour that was awakened.
				DestroyTree(go);
				if (go.transform.parentT != null) go.transform.parentT.children.Remove(go.transform);
				objects.Remove(go);
			}
			else if (obj is Component c)
			{
				// As with whole objects, a destroyed component gets OnDisable here but no
				// OnDestroy.
				if (c is Behaviour b) Sleep(b);
				c.destroyed = true;
				c.gameObject.components.Remove(c);
			}
		}

		static void DestroyTree(GameObject go)
		{
			foreach (Component c in go.components) c.destroyed = true;
			go.destroyed = true;
			objects.Remove(go);
			foreach (Transform child in go.transform.children.ToList()) DestroyTree(child.gameObject);
		}

		// ---- messages ----

		static readonly Dictionary<(Type, string, int), MethodInfo> methodCache = new Dictionary<(Type, string, int), MethodInfo>();

		static MethodInfo FindMethod(Type type, string name, int args)
		{
			var key = (type, name, args);
			if (methodCache.TryGetValue(key, out MethodInfo found)) return found;
			for (Type t = type; t != null && found == null; t = t.BaseType)
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args);
			methodCache[key] = found;
			return found;
		}

		static void Call(Component c, string name)
		{
			MethodInfo m = FindMethod(c.GetType(), name, 0);
			if (m != null) Invoke(c, m, null);
		}

		internal static void SendMessageTo(Component c, string name, object arg)
		{
			MethodInfo m = FindMethod(c.GetType(), name, 1) ?? FindMethod(c.GetType(), name, 0);
			if (m == null) return;
			Invoke(c, m, m.GetParameters().Length == 1 ? new[] { arg } : null);
		}

		static object Invoke(object target, MethodInfo m, object[] args)
		{
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		// ---- Invoke ----

		internal static void AddInvoke(MonoBehaviour target, string method, float time, float repeat)
		{
			invokes.Add(new InvokeEntry { target = target, method = method, due = Time.time + time, repeat = repeat });
		}

		internal static void CancelInvoke(MonoBehaviour target, string method)
		{
			invokes.RemoveAll(i => i.target == (object)target && (method == null || i.method == method));
		}

		static void RunInvokes()
		{
			foreach (InvokeEntry entry in invokes.ToList())
			{
				if (!invokes.Contains(entry)) continue;
				if (entry.target.destroyed) { invokes.Remove(entry); continue; }
				if (entry.due > Time.time) continue;
				if (entry.repeat > 0f) entry.due += entry.repeat; else invokes.Remove(entry);
				MethodInfo m = FindMethod(entry.target.GetType(), entry.method, 0);
				if (m != null) Invoke(entry.target, m, null);
			}
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine { owner = owner, routine = routine };
			coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutines(Behaviour owner)
		{
			foreach (Coroutine co in coroutines.Where(c => c.owner == (object)owner)) co.stopped = true;
		}

		static void RunCoroutines()
		{
			foreach (Coroutine co in coroutines.ToList())
			{
				if (co.stopped || co.owner.destroyed) { co.stopped = true; coroutines.Remove(co); continue; }
				if (co.Waiting()) continue;
				Step(co);
			}
			coroutines.RemoveAll(c => c.stopped || c.finished);
		}

		static void Step(Coroutine co)
		{
			bool more;
			try { more = co.routine.MoveNext(); }
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (co.stopped) return;
			if (!more) { co.finished = true; return; }
			co.wait = co.routine.Current;
			co.waitStart = Time.time;
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal object wait;
		internal float waitStart;
		internal bool stopped, finished;

		internal bool Waiting()
		{
			switch (wait)
			{
				case WaitForSeconds w: return Time.time - waitStart < w.seconds;
				case CustomYieldInstruction c: return c.keepWaiting;
				case AsyncOperation a: return !a.isDone;
				// A yielded Coroutine or IEnumerator falls here and resumes on the next frame,
				// whereas Unity waits until that nested routine finishes.
				default: return false;
			}
		}
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	/// <summary>
	/// Unlike Unity's CustomYieldInstruction, this one is not an IEnumerator, so it cannot be
	/// passed to StartCoroutine itself.
	/// </summary>
	public abstract class CustomYieldInstruction
	{
		public abstract bool keepWaiting { get; }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return !predicate(); } }
	}

	public class AsyncOperation : YieldInstruction
	{
		public virtual bool isDone { get; internal set; }
	}
}
