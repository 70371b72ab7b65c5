/*
 * Fades a panel's own Image, and the children it displays, when the bound bool changes. A true
 * value tweens the Image to EndColor over 0.5s and adds child text and image fades to white that
 * start 0.3s in and last 0.5s. A false value tweens the Image back to StartColor and snaps those
 * children to StartColor at once. SetAnimations walks the child tree recursively and inserts every
 * child tween into the one shared sequence.
 */
using DG.Tweening;
using Slash.Unity.DataBind.Core.Presentation;
using Slash.Unity.DataBind.Foundation.Setters;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket
{
	
	public class ColorFading : SingleSetter<bool>
    {
        public Color StartColor = Color.clear;
        public Color EndColor = Color.black;

        private Image image;
        private List<Transform> childs;

        public void Awake()
        {
            base.Awake();
            image = GetComponent<Image>();
        }

        protected override void OnValueChanged(bool newValue)
        {
            var seq = DOTween.Sequence();
            if (newValue)
            {
                seq.Append(image.DOColor(EndColor, 0.5f));
                SetAnimations(seq, transform, Color.white, 0.3f, 0.5f, false);
            }
            else
            {
                seq.Append(image.DOColor(StartColor, 0.5f));
                SetAnimations(seq, transform, StartColor, 0, 0, false);
            }

        }

        /// <summary>
        /// A child qualifies when its ResourceContext says its icon is displayed or when an
        /// ancestor qualified. It is first forced to white, so each fade starts from white. Its
        /// tweens are inserted at offset rather than appended, so all children fade in parallel.
        /// </summary>
        private void SetAnimations(Sequence seq, Transform current, Color color, float offset = 0, float duration = 0, bool runAnim = false)
        {
            foreach (Transform child in current)
            {
                var childRunAnim = runAnim;
                var context = child.GetComponent<ContextHolder>() ? child.GetComponent<ContextHolder>().Context : null;
                // A child without a ContextHolder, or with another context type, gets a throwaway
                // ResourceContext so the check needs no null test. Such a child is animated only
                // through an animated ancestor or through that placeholder's own flag.
                var resourceContext = context as ResourceContext ?? new ResourceContext(string.Empty, string.Empty, double.NegativeInfinity, -1d, null);
                if (resourceContext.IconIsDisplayed || runAnim)
                {
                    var text = child.GetComponent<TextMeshProUGUI>();
                    if (text != null)
                    {
                        text.color = Color.white;
                        seq.Insert(offset, text.DOColor(color, duration));
                    }

                    var img = child.GetComponent<Image>();
                    if (img != null)
                    {
                        img.color = Color.white;
                        seq.Insert(offset, img.DOColor(color, duration));
                    }
                    // Once a child is animated, runAnim is passed down, so every child below it is
                    // animated whatever its own context says; its later siblings are not.
                    childRunAnim = true;
                }
                SetAnimations(seq, child, color, offset, duration, childRunAnim);
            }
        }
    }
}
