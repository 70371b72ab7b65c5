/*
 * On each click of the linked button, takes a text object from the pool and shows the last bound
 * string on it just above the mouse. The object then eases upward for Duration and goes back to
 * the pool at the end. Both offsets are multiplied by the scale factor DpCanvasScaler last
 * computed.
 */
using UnityEngine;
using Slash.Unity.DataBind.Foundation.Setters;
using TMPro;
using DG.Tweening;
using UnityEngine.UI;

namespace Melnovia {
	public class OnButtonClickedTextAnimation : SingleSetter<string> {
		public Button Button;
		public float Duration = 0.5f;
		public TextPool Pool;

		private const float yMove = 70;

		private string textToShow;
		private static Vector3 START_OFFSET = new Vector3(0, 50, 0);
		private Transform rootTransform;

		protected override void Awake() {
			base.Awake();

			var canvasScaler = GetComponentInParent<DpCanvasScaler>();
			// The parent scaler's transform scale converts the start offset into world units.
			// Without a scaler, a scale of 1 is used.
			rootTransform = canvasScaler != null ? canvasScaler.transform : null;
		}

		protected override void OnEnable() {
			base.OnEnable();

			Button.onClick.AddListener(onClick);
		}

		protected override void OnDisable() {
			base.OnDisable();

			Button.onClick.RemoveListener(onClick);
		}

		void onClick() {
			// Nothing is shown for a null or empty string, or when the pool has no object to give.
			if (string.IsNullOrEmpty(textToShow)) { return; }
			var textObj = Pool.PopInstance();
			if (textObj == null) { return; }
			var obj = textObj;
			var textComp = obj.GetComponent<TextMeshProUGUI>();
			textComp.text = textToShow;
			obj.transform.localScale = Vector3.one;
			// With a scale factor of 1.5 and a root scale of 1, the text starts 75 pixels above
			// the mouse and rises by 105 local units.
			obj.transform.position = Input.mousePosition + START_OFFSET * DpCanvasScaler.CurrentScaleFactor * (rootTransform != null ? rootTransform.localScale.y : 1);

			Sequence sequence = DOTween.Sequence();
			sequence.Append(obj.transform.DOLocalMoveY(obj.transform.localPosition.y + yMove * DpCanvasScaler.CurrentScaleFactor, Duration).SetEase(Ease.InCubic));
			sequence.AppendCallback(() => {
				Pool.PushInstance(obj);
			});
		}

		protected override void OnValueChanged(string newValue) {
			textToShow = newValue;
		}
	}
}
