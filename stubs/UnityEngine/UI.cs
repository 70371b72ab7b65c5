// Stand-in for the Unity UI package (UnityEngine.UI, UnityEngine.EventSystems) and UnityEngine.Events:
// plain components that hold their values; layout and drawing are no-ops.
using System.Collections.Generic;

namespace UnityEngine.Events {
	/// <summary>
	/// Components keep their values, and events call their listeners in the order added; layout and
	/// drawing do nothing.
	/// </summary>
	public delegate void UnityAction();

	public class UnityEvent {
		private readonly List<UnityAction> listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) { this.listeners.Add(call); }
		public void RemoveListener(UnityAction call) { this.listeners.Remove(call); }

		public void Invoke() {
			foreach (UnityAction call in this.listeners.ToArray()) call();
		}
	}
}

namespace UnityEngine.EventSystems {
	public class UIBehaviour : MonoBehaviour {
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void OnDisable() { }
	}

	public interface IPointerClickHandler {
		void OnPointerClick(PointerEventData eventData);
	}

	public class PointerEventData {
		public enum InputButton {
			Left = 0,
			Right = 1,
		}

		public InputButton button { get; set; }
	}
}

namespace UnityEngine.UI {
	using UnityEngine.EventSystems;
	using UnityEngine.Events;

	public abstract class Graphic : UIBehaviour {
		public virtual Color color { get; set; } = Color.white;
		public virtual Material material { get; set; }
		public RectTransform rectTransform { get { return (RectTransform)this.transform; } }
	}

	public abstract class MaskableGraphic : Graphic {
	}

	public class Image : MaskableGraphic {
		public Sprite sprite { get; set; }
		public virtual float preferredWidth { get { return this.sprite == null ? 0 : this.sprite.rect.width; } }
		public virtual float preferredHeight { get { return this.sprite == null ? 0 : this.sprite.rect.height; } }
	}

	public class RawImage : MaskableGraphic {
		public Texture texture { get; set; }
		public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
	}

	public class Selectable : UIBehaviour {
		public bool interactable { get; set; } = true;
	}

	public class Button : Selectable {
		public class ButtonClickedEvent : UnityEvent {
		}

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}

	public class Slider : Selectable {
		private float valueField;
		public float maxValue { get; set; } = 1;
		/// <summary>
		/// Clamps from 0, as this stub has no minValue.
		/// </summary>
		public float value { get { return this.valueField; } set { this.valueField = Mathf.Clamp(value, 0, this.maxValue); } }
	}

	public class Scrollbar : Selectable {
		private float valueField;
		public float value { get { return this.valueField; } set { this.valueField = Mathf.Clamp01(value); } }
	}

	public class ScrollRect : UIBehaviour {
		public Vector2 normalizedPosition { get; set; }
	}

	public abstract class LayoutGroup : UIBehaviour {
	}

	public static class LayoutRebuilder {
		/// <summary>
		/// Empty here, where Unity recomputes the layout of the given root at once.
		/// </summary>
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) {
		}
	}
}
