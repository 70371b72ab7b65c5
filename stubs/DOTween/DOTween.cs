// Stand-in for DOTween (Demigiant, namespace DG.Tweening), with the shortcuts of its UI module. Not the
// library: a shortcut sets its target's end value at once, and a sequence runs all its callbacks, in the
// order they were added, on the next frame (DOTween's own update component runs them). A killed sequence
// runs none; Kill(true) is Kill, as end values are already set.
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening {
	public delegate void TweenCallback();

	public enum Ease {
		Linear = 1,
		OutQuad = 6,
		InCubic = 8,
		InQuart = 11,
		OutQuart = 12,
		InExpo = 17,
		OutExpo = 18,
		InCirc = 20,
		OutCirc = 21,
		OutBack = 27
	}

	public abstract class Tween {
		public float timeScale = 1f;
		internal bool killed;
		internal bool completed = true;

		public void Kill(bool complete = false) {
			this.killed = true;
		}

		/// <summary>
		/// Does nothing in this stub, whereas DOTween moves the tween to the given time.
		/// </summary>
		public void Goto(float to) {
		}

		public Tween Play() {
			return this;
		}

		/// <summary>
		/// A shortcut's tween starts out completed, so it never reports playing in this stub. In
		/// DOTween it plays for its duration. A sequence reports playing until the frame that runs
		/// it.
		/// </summary>
		public bool IsPlaying() {
			return !this.killed && !this.completed;
		}
	}

	public class Tweener : Tween {
	}

	public sealed class Sequence : Tween {
		private readonly List<TweenCallback> callbacks = new List<TweenCallback>();

		internal Sequence() {
			this.completed = false;
		}

		/// <summary>
		/// These four methods ignore their tweens and intervals, so timing and nesting have no
		/// effect here, unlike DOTween.
		/// </summary>
		public Sequence Append(Tween t) { return this; }
		public Sequence Insert(float atPosition, Tween t) { return this; }
		public Sequence AppendInterval(float interval) { return this; }
		public Sequence PrependInterval(float interval) { return this; }

		public Sequence AppendCallback(TweenCallback callback) {
			this.callbacks.Add(callback);
			return this;
		}

		public Sequence InsertCallback(float atPosition, TweenCallback callback) {
			this.callbacks.Add(callback);
			return this;
		}

		internal void Complete() {
			foreach (TweenCallback callback in this.callbacks) {
				if (this.killed) break;
				callback();
			}
			this.completed = true;
		}
	}

	public static class DOTween {
		private static readonly List<Sequence> pending = new List<Sequence>();
		private static DOTweenComponent component;

		public static Sequence Sequence() {
			if (!component) {
				pending.Clear();
				component = new GameObject("[DOTween]").AddComponent<DOTweenComponent>();
			}
			Sequence s = new Sequence();
			pending.Add(s);
			return s;
		}

		internal static void CompletePending() {
			Sequence[] due = pending.ToArray();
			pending.Clear();
			foreach (Sequence s in due) {
				if (!s.killed) s.Complete();
			}
		}
	}

	public static class TweenSettingsExtensions {
		/// <summary>
		/// The ease is ignored in this stub, where DOTween sets the tween's easing.
		/// </summary>
		public static T SetEase<T>(this T t, Ease ease) where T : Tween {
			return t;
		}
	}

	public static class ShortcutExtensions {
		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) {
			target.localScale = endValue;
			return new Tweener();
		}

		public static Tweener DOScale(this Transform target, float endValue, float duration) {
			return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
		}

		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration) {
			target.position = endValue;
			return new Tweener();
		}

		public static Tweener DOMoveY(this Transform target, float endValue, float duration) {
			Vector3 p = target.position;
			p.y = endValue;
			target.position = p;
			return new Tweener();
		}

		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration) {
			target.localPosition = endValue;
			return new Tweener();
		}

		public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration) {
			Vector3 p = target.localPosition;
			p.y = endValue;
			target.localPosition = p;
			return new Tweener();
		}

		// A shake ends where it started.
		public static Tweener DOShakeScale(this Transform target, float duration) {
			return new Tweener();
		}

		public static Tweener DOFloat(this Material target, float endValue, string property, float duration) {
			target.SetFloat(property, endValue);
			return new Tweener();
		}
	}

	public static class DOTweenModuleUI {
		public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) {
			target.anchoredPosition = endValue;
			return new Tweener();
		}

		public static Tweener DOColor(this Graphic target, Color endValue, float duration) {
			target.color = endValue;
			return new Tweener();
		}

		public static Tweener DOFade(this Graphic target, float endValue, float duration) {
			Color c = target.color;
			c.a = endValue;
			target.color = c;
			return new Tweener();
		}
	}
}

namespace DG.Tweening.Core {
	/// <summary>DOTween's update component: runs the sequences made since the last frame.</summary>
	public class DOTweenComponent : MonoBehaviour {
		private void Update() {
			DOTween.CompletePending();
		}
	}
}
