/*
 * Flashes the target Image each time the bound bool turns true, first killing any flash still
 * running so two never overlap; false does nothing. The final callback clears the sequence field
 * once the flash ends.
 */
using DG.Tweening;
using Slash.Unity.DataBind.Foundation.Setters;
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket
{
	public class ColorFlashSetter : ComponentSingleSetter<Image, bool>
    {
        public float FlashDuration = 0.1f;
        public Color FlashingColor = Color.clear;
        public Color NormalColor = Color.clear;
        public float FlashCount = 1.0f;

        private Sequence sequence;

        protected override void OnValueChanged(bool newValue)
        {
            if (newValue)
            {
                if (sequence != null)
                {
                    sequence.Kill();
                    sequence = null;
                }
                Target.color = FlashingColor;
                sequence = DOTween.Sequence();
                // Each pass tweens to FlashingColor and then to NormalColor, FlashDuration each;
                // the first pass just holds, since the color was already set. A fractional count
                // rounds up: 1.5 gives two passes of 0.2s each.
                for (int i = 0; i < FlashCount; i++)
                {
                    sequence.Append(Target.DOColor(FlashingColor, FlashDuration).SetEase(Ease.InExpo));
                    sequence.Append(Target.DOColor(NormalColor, FlashDuration));
                }
                sequence.AppendCallback(() => { sequence = null; });
            }
        }
    }
}
