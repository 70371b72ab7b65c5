// Stand-in for the Unity engine's player loop: MonoBehaviour messages (found by reflection), coroutines and
// their yield instructions, and Time. One EngineLoop.Frame call advances one frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public static class Time {
		/// <summary>
		/// There is no timeScale: time and unscaledTime grow by the same deltaTime, where in Unity
		/// time follows Time.timeScale.
		/// </summary>
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static float unscaledTime { get; internal set; }
		internal static int frameCount;
	}

	/// <summary>The player loop. The host (or a test) calls Frame once per frame.</summary>
	public static class EngineLoop {
		/// <summary>Advances one frame: Time and the pressed keys, then Start (once), FixedUpdate, Update, coroutines, LateUpdate.</summary>
		public static void Frame(float deltaTime) {
			Time.deltaTime = deltaTime;
			Time.time += Time.deltaTime;
			Time.unscaledTime += deltaTime;
			Time.frameCount++;
			Input.NextFrame();
			// Components added during this frame join the next one.
			MonoBehaviour[] live = GameObject.all.ToArray().SelectMany(g => g.components).OfType<MonoBehaviour>().ToArray();
			foreach (MonoBehaviour mb in live) {
				if (mb.started || !Runs(mb)) continue;
				mb.started = true;
				Messages.Send(mb, "Start");
			}
			// FixedUpdate runs exactly once per frame, whatever deltaTime is; Unity runs it on a
			// fixed time step, zero or several times in a frame.
			foreach (MonoBehaviour mb in live) if (mb.started && Runs(mb)) Messages.Send(mb, "FixedUpdate");
			foreach (MonoBehaviour mb in live) if (mb.started && Runs(mb)) Messages.Send(mb, "Update");
			foreach (MonoBehaviour mb in live) {
				foreach (Coroutine co in mb.coroutines.ToArray()) {
					if (mb.destroyed || co.done || co.startFrame == Time.frameCount) continue;
					co.Step();
					if (co.done) mb.coroutines.Remove(co);
				}
			}
			foreach (MonoBehaviour mb in live) if (mb.started && Runs(mb)) Messages.Send(mb, "LateUpdate");
		}

		/// <summary>Sends OnApplicationPause(paused) to every component.</summary>
		public static void SendPause(bool paused) {
			SendAll("OnApplicationPause", paused);
		}

		/// <summary>Sends OnApplicationFocus(focus) to every component.</summary>
		public static void SendFocus(bool focus) {
			SendAll("OnApplicationFocus", focus);
		}

		/// <summary>Destroys every object; resets Time, Application.QuitRequested and the PlayerPrefs cache (between tests).</summary>
		public static void Clear() {
			foreach (GameObject g in GameObject.all.ToArray()) {
				if (g.transform.parent == null) Object.Destroy(g);
			}
			GameObject.all.Clear();
			Time.deltaTime = Time.time = Time.unscaledTime = 0;
			Time.frameCount = 0;
			Application.QuitRequested = false;
			PlayerPrefs.Forget();
		}

		private static bool Runs(MonoBehaviour mb) {
			return !mb.destroyed && mb.awoken && mb.enabled && mb.gameObject.activeInHierarchy;
		}

		private static void SendAll(string message, bool value) {
			foreach (MonoBehaviour mb in GameObject.all.ToArray().SelectMany(g => g.components).OfType<MonoBehaviour>().ToArray()) {
				if (!mb.destroyed && mb.awoken) Messages.Send(mb, message, value);
			}
		}
	}

	/// <summary>Finds and calls MonoBehaviour messages (private or public, inherited) by reflection.</summary>
	internal static class Messages {
		private static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

		internal static void Awaken(Component c) {
			c.awoken = true;
			Send(c, "Awake");
			if (c is Behaviour b && b.enabled && !c.destroyed && c.gameObject.activeInHierarchy) Send(c, "OnEnable");
		}

		internal static void Send(Component c, string message, params object[] args) {
			if (!(c is MonoBehaviour)) return;
			MethodInfo m = Find(c.GetType(), message, args.Length);
			if (m == null) return;
			try {
				m.Invoke(c, args);
			} catch (TargetInvocationException e) {
				Debug.LogError(e.InnerException);
			}
		}

		private static MethodInfo Find(Type type, string message, int argCount) {
			lock (cache) {
				if (cache.TryGetValue((type, message), out MethodInfo found)) return found;
				for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
					found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(mi => mi.Name == message && mi.GetParameters().Length == argCount && !mi.IsAbstract);
					if (found != null) break;
				}
				cache[(type, message)] = found;
				return found;
			}
		}
	}

	public class YieldInstruction {
	}

	public class WaitForSeconds : YieldInstruction {
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public abstract class CustomYieldInstruction : IEnumerator {
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return this.keepWaiting; }
		public void Reset() { }
	}

	public sealed class WaitWhile : CustomYieldInstruction {
		private readonly Func<bool> predicate;
		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return this.predicate(); } }
	}

	public class AsyncOperation : YieldInstruction {
		public virtual bool isDone { get; internal set; }
	}

	/// <summary>A running routine: a stack of enumerators and what the top one waits for.</summary>
	public sealed class Coroutine : YieldInstruction {
		private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		private object waitingFor;
		private float waitUntil;
		internal readonly int startFrame;
		internal bool done;

		internal Coroutine(IEnumerator routine) {
			this.stack.Push(routine);
			this.startFrame = Time.frameCount;
		}

		internal void Step() {
			if (this.waitingFor is WaitForSeconds && Time.time < this.waitUntil) return;
			if (this.waitingFor is AsyncOperation op && !op.isDone) return;
			if (this.waitingFor is Coroutine co && !co.done) return;
			this.waitingFor = null;
			try {
				while (this.stack.Count > 0) {
					IEnumerator top = this.stack.Peek();
					if (!top.MoveNext()) {
						this.stack.Pop();
						continue;
					}
					object current = top.Current;
					if (current is IEnumerator nested) {
						this.stack.Push(nested);
						continue;
					}
					if (current is WaitForSeconds wait) this.waitUntil = Time.time + wait.seconds;
					this.waitingFor = current;
					return;
				}
			} catch (Exception e) {
				Debug.LogError(e);
			}
			this.done = true;
		}
	}
}
