// Stand-in for the DigitalRuby.Tween library: GameObject.Tween for Vector2 and Color, one tween per
// object and key, with progress and completion callbacks run as the engine's frames pass.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DigitalRuby.Tween;

namespace DigitalRuby.Tween
{
	public static class TweenScaleFunctions
	{
		public static readonly Func<float, float> Linear = t => t;
		public static readonly Func<float, float> CubicEaseIn = t => t * t * t;
		public static readonly Func<float, float> CubicEaseOut = t => { float u = t - 1f; return u * u * u + 1f; };
		public static readonly Func<float, float> CubicEaseInOut = t => t < 0.5f ? 4f * t * t * t : 1f - (float)Math.Pow(-2f * t + 2f, 3) / 2f;
	}

	/// <summary>
	/// Only the object, the key and Update are offered here; the library's ITween also has State,
	/// Pause, Resume and Stop, which callers cannot use against this stub.
	/// </summary>
	public interface ITween
	{
		GameObject GameObject { get; }
		object Key { get; }
		bool Update(float elapsedTime);
	}

	public interface ITween<T> : ITween where T : struct
	{
		T CurrentValue { get; }
	}

	public class Tween<T> : ITween<T> where T : struct
	{
		readonly Func<T, T, float, T> lerp;
		readonly Func<float, float> scale;
		readonly Action<ITween<T>> progress, completion;
		float elapsed;

		public GameObject GameObject { get; internal set; }
		public object Key { get; internal set; }
		public T StartValue { get; private set; }
		public T EndValue { get; private set; }
		public float Duration { get; private set; }
		public T CurrentValue { get; private set; }
		public float CurrentProgress { get; private set; }

		internal Tween(T start, T end, float duration, Func<float, float> scale, Action<ITween<T>> progress, Action<ITween<T>> completion, Func<T, T, float, T> lerp)
		{
			StartValue = start; EndValue = end; Duration = duration; CurrentValue = start;
			this.scale = scale ?? TweenScaleFunctions.Linear; this.progress = progress; this.completion = completion; this.lerp = lerp;
		}

		public bool Update(float elapsedTime)
		{
			elapsed += elapsedTime;
			CurrentProgress = Duration <= 0f ? 1f : Math.Min(1f, elapsed / Duration);
			CurrentValue = lerp(StartValue, EndValue, scale(CurrentProgress));
			progress?.Invoke(this);
			if (CurrentProgress < 1f) return false;
			completion?.Invoke(this);
			return true;
		}
	}

	public static class TweenFactory
	{
		static readonly List<ITween> tweens = new List<ITween>();
		static bool hooked;

		internal static Tween<T> Add<T>(GameObject go, object key, Tween<T> tween) where T : struct
		{
			if (!hooked) { Engine.FrameTick += Tick; hooked = true; }
			tweens.RemoveAll(t => t.GameObject == (object)go && Equals(t.Key, key));
			tween.GameObject = go;
			tween.Key = key;
			tweens.Add(tween);
			return tween;
		}

		static void Tick()
		{
			foreach (ITween t in tweens.ToList())
			{
				if (!tweens.Contains(t)) continue;
				if (t.GameObject == null) { tweens.Remove(t); continue; }
				if (t.Update(Time.deltaTime)) tweens.Remove(t);
			}
		}

		/// <summary>Drops every running tween (a fresh engine).</summary>
		public static void Clear() { tweens.Clear(); hooked = false; }
	}
}

// Tween is called on GameObjects without a using of the library's namespace, so the extensions live outside it.
public static class GameObjectTweenExtensions
{
	public static Tween<Vector2> Tween(this GameObject go, object key, Vector2 start, Vector2 end, float duration, Func<float, float> scale, Action<ITween<Vector2>> progress, Action<ITween<Vector2>> completion = null)
	{
		return TweenFactory.Add(go, key, new Tween<Vector2>(start, end, duration, scale, progress, completion, (a, b, t) => a + (b - a) * t));
	}

	public static Tween<Color> Tween(this GameObject go, object key, Color start, Color end, float duration, Func<float, float> scale, Action<ITween<Color>> progress, Action<ITween<Color>> completion = null)
	{
		return TweenFactory.Add(go, key, new Tween<Color>(start, end, duration, scale, progress, completion, (a, b, t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t)));
	}
}
