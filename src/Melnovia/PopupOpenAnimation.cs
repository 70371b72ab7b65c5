/*
 * Opens and closes a popup panel from a bound bool. The panel is tweened between ButtonPos and the
 * screen center while its scale moves between 0.001 and 1. A new value first finishes any
 * animation still flagged as running. Update forces the end state once Duration plus half a second
 * has passed. With KeepActive, a closed panel stays active but is parked off screen at tiny scale
 * instead of being deactivated.
 */
using UnityEngine;
using DG.Tweening;
using Slash.Unity.DataBind.Foundation.Setters;

namespace Melnovia {
	public class PopupOpenAnimation : ComponentSingleSetter<RectTransform, bool> {
		private const float MIN_SCALE = 0.001f;

		private Vector3 MIN_SCALE_VECTOR = new Vector3(MIN_SCALE, MIN_SCALE);
		private Vector3 OFFSCREEN_POS = new Vector3(10000, 10000);

		public RectTransform ButtonPos;
		public RectTransform PanelBG;
		public float Duration = 0.5f;
		public bool KeepActive;

		private bool firstStart = true;
		private Sequence currentSequence;
		private bool openAnimIsPlaying;
		private bool closeAnimIsPlaying;
		private float timeToForceFinish;
		protected void Awake () {
			// The panel starts closed before base.Awake runs: it is deactivated or, with
			// KeepActive, moved off screen.
			if (firstStart) {
				if (KeepActive) {
					PanelBG.gameObject.SetActive(true);
					PanelBG.position = OFFSCREEN_POS;
				} else {
					PanelBG.gameObject.SetActive(false);
				}
				firstStart = false;
			}

			base.Awake();
		}

		/// <summary>
		/// The countdown is lowered each frame. Once it is below zero, every later frame finishes
		/// whichever animation is still flagged.
		/// </summary>
		protected void Update() {
			if (timeToForceFinish < 0) {
				finishAnimsWhenNeeded();
			} else {
				timeToForceFinish -= Time.deltaTime;
			}
		}
		
		void finishOpenAnim () {
			PanelBG.localScale = Vector2.one;
			PanelBG.position = new Vector3(Screen.width/2, Screen.height/2);
			finishAnim();
			openAnimIsPlaying = false;
		}

		void finishCloseAnim() {
			if (KeepActive) {
				PanelBG.localScale = MIN_SCALE_VECTOR;
				PanelBG.position = OFFSCREEN_POS;
			} else {
				PanelBG.gameObject.SetActive(false);
			}
			finishAnim();
			closeAnimIsPlaying = false;
		}

		/// <summary>
		/// The sequence is killed only while it is playing, and the field is cleared either way.
		/// </summary>
		void finishAnim() {
			if (currentSequence.IsPlaying()) currentSequence.Kill();
			currentSequence = null;
		}

		void finishAnimsWhenNeeded() {
			if (openAnimIsPlaying) {
				finishOpenAnim();
			}
			if (closeAnimIsPlaying) {
				finishCloseAnim();
			}
		}

		protected override void OnValueChanged(bool newValue) {
			finishAnimsWhenNeeded();
			// For example, a Duration of 0.5 gives the tween 1 second before Update snaps the
			// panel to its end state.
			timeToForceFinish = Duration + 0.5f;
			if (newValue) {
				// open popup
				PanelBG.gameObject.SetActive(true);
				openAnimIsPlaying = true;
				// Opening starts at tiny scale on the button and ends full size at the screen
				// center, the same state finishOpenAnim sets.
				PanelBG.localScale = MIN_SCALE_VECTOR;
				PanelBG.position = ButtonPos.position;

				currentSequence = DOTween.Sequence();
				currentSequence.Insert(0, PanelBG.DOScale(1, Duration).SetEase(Ease.InQuart));
				currentSequence.Insert(0, PanelBG.DOMove(new Vector3(Screen.width / 2, Screen.height / 2), Duration).SetEase(Ease.InQuart));
				currentSequence.AppendCallback(finishOpenAnim);
			} else {
				// close popup
				closeAnimIsPlaying = true;
				// Closing runs the opposite path with an out-ease and ends in finishCloseAnim.
				currentSequence = DOTween.Sequence();
				currentSequence.Insert(0, PanelBG.DOScale(MIN_SCALE, Duration).SetEase(Ease.OutQuart));
				currentSequence.Insert(0, PanelBG.DOMove(ButtonPos.position, Duration).SetEase(Ease.OutQuart));
				currentSequence.AppendCallback(finishCloseAnim);
			}
		}
	}
}
