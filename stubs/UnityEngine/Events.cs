// Stand-in for the game engine's UnityEngine.Events: UnityAction and UnityEvent with run-time listeners.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	/// <summary>Run-time listeners, and persistent calls as a scene file wires them: a target object, a method name and
	/// fixed arguments, copied with their targets mapped when an object tree is instantiated.</summary>
	public abstract class UnityEventBase
	{
		class PersistentCall { public Object target; public string method; public object[] args; }
		List<PersistentCall> calls = new List<PersistentCall>();

		public void AddPersistentListener(Object target, string methodName, params object[] args)
		{
			calls.Add(new PersistentCall { target = target, method = methodName, args = args });
		}

		protected void InvokePersistent(object dynamicArg, bool hasDynamic)
		{
			foreach (PersistentCall c in calls.ToList())
			{
				if (!c.target) continue;
				var m = c.target.GetType().GetMethods().First(x => x.Name == c.method && (x.GetParameters().Length == c.args.Length || hasDynamic && c.args.Length == 0 && x.GetParameters().Length == 1));
				m.Invoke(c.target, m.GetParameters().Length == c.args.Length ? c.args : new[] { dynamicArg });
			}
		}

		internal UnityEventBase Copy(Func<Object, Object> map)
		{
			var e = (UnityEventBase)MemberwiseClone();
			e.calls = calls.Select(c => new PersistentCall { target = map(c.target), method = c.method, args = c.args }).ToList();
			e.CopyListeners();
			return e;
		}

		protected abstract void CopyListeners();
	}

	public class UnityEvent : UnityEventBase
	{
		List<UnityAction> listeners = new List<UnityAction>();
		public void AddListener(UnityAction call) { listeners.Add(call); }
		public void RemoveListener(UnityAction call) { listeners.Remove(call); }
		public void Invoke() { InvokePersistent(null, false); foreach (UnityAction a in listeners.ToList()) a(); }
		protected override void CopyListeners() { listeners = listeners.ToList(); }
	}

	public class UnityEvent<T0> : UnityEventBase
	{
		public void Invoke(T0 arg0) { InvokePersistent(arg0, true); }
		protected override void CopyListeners() { }
	}
}
