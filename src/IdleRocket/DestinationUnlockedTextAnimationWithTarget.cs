/*
 * Plays a one-shot fly-to-target animation on this text when the bound bool turns true. It resets
 * color, position and scale, shakes, then moves to TargetPosition while shrinking to nothing. A
 * true that arrives while an animation runs is ignored, and false starts nothing.
 */
using DG.Tweening;
using Slash.Unity.DataBind.Foundation.Setters;
using TMPro;
using UnityEngine;

namespace IdleRocket
{
	public class DestinationUnlockedTextAnimationWithTarget : SingleSetter<bool>
    {
        public Transform TargetPosition;
        public Transform StartingPosition;
        public float Duration = .5f;
        public Color StartColor = Color.white;
        public Color EndColor = Color.white;

        private bool animationIsRunning;
        private bool newDestination;
        private TextMeshProUGUI text;

        protected override void Awake()
        {
            base.Awake();
            text = GetComponent<TextMeshProUGUI>();
        }

        protected override void OnValueChanged(bool newValue)
        {
            newDestination = newValue;
            if (newValue && !animationIsRunning)
            {
                animationIsRunning = true;
                text.color = StartColor;
                transform.position = StartingPosition.position;
                transform.localScale = Vector3.one;
                var s = DOTween.Sequence();
                s.Append(transform.DOShakeScale(0.2f));
                s.Append(transform.DOMove(TargetPosition.position, Duration).SetEase(Ease.InCubic));
                // Inserted at an absolute time, so the shrink overlaps the move. With Duration
                // 0.5, the move runs 0.2–0.7s after the 0.2s shake, and the shrink runs
                // 0.25–0.58s, ending before the move does.
                s.Insert(Duration/2, transform.DOScale(Vector3.zero, Duration*0.66f).SetEase(Ease.InCubic));
                s.AppendCallback(() => { animationIsRunning = false; });
            }
        }
    }
}
