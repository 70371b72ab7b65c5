/*
 * Slides an upgrade panel in from the right when the bound bool turns true and slides it back out
 * after it has sat fully in place for Time seconds. Awake records the laid-out position as basePos
 * and parks the panel one width to the right, at animFrom. Update follows the component context on
 * the grandparent's ContextHolder. It disables the button and forces the panel out while the
 * component is locked, and starts the slide-out when CanUpgrade turns true. It snaps the panel out
 * of view when the context switches to another component. animRunning keeps a new slide from
 * starting mid-tween.
 */
using DG.Tweening;
using Slash.Unity.DataBind.Core.Presentation;
using Slash.Unity.DataBind.Foundation.Setters;
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket
{
	public class FlyInActivate : SingleSetter<bool>
    {
        public float Time = 3f;
        public Button Button;

        private float runningTime;
        private ContextHolder contextHolder;
        private RocketUpgradeableComponentContext context;
        private RocketUpgradeableComponentContext temp;
        private Sequence seq;
        private RectTransform rect;
        private Vector2 basePos;
        private Vector2 animFrom;
        private bool animRunning;
        private bool lastCanUpgrade = true;

        private void Awake()
        {
            base.Awake();
            if (rect == null)
            {
                rect = GetComponent<RectTransform>();
            }
            // Example: a panel at anchored x 20 that is 300 wide starts at x 320.
            animFrom = new Vector2(rect.anchoredPosition.x + rect.rect.width, rect.anchoredPosition.y);
            basePos = rect.anchoredPosition;
            rect.anchoredPosition = animFrom;
        }

        protected override void OnValueChanged(bool newValue)
        {
            if (newValue)
            {
                AnimIn();
            }
            else if (!newValue && rect.anchoredPosition != animFrom)
            {
                // A false while the panel is shown or moving restarts the full countdown rather
                // than hiding the panel.
                runningTime = Time;
            }
        }

        public void AnimIn()
        {
            // Ignored when the panel is already in place or mid-slide. The tween always starts
            // from animFrom and runs for 0.6s.
            if (rect.anchoredPosition != basePos && !animRunning)
            {
                if (seq != null)
                {
                    seq.Kill();
                }
                rect.anchoredPosition = animFrom;
                animRunning = true;
                seq = DOTween.Sequence();
                seq.Insert(0f, rect.DOAnchorPos(basePos, 0.6f, false).SetEase(Ease.InCirc));
                seq.AppendCallback(() =>
                {
                    animRunning = false;
                });
                runningTime = Time;
            }
        }

        public void ResetTimer()
        {
            runningTime = Time;
        }

        public void AnimOut()
        {
            if (seq != null)
            {
                seq.Kill();
            }
            animRunning = true;
            seq = DOTween.Sequence();
            rect.anchoredPosition = basePos;
            seq.Insert(0f, rect.DOAnchorPos(animFrom, 0.4f, false).SetEase(Ease.InCirc));
            seq.AppendCallback(() =>
            {
                animRunning = false;
            });
        }

        public void Update()
        {
            if (contextHolder == null)
            {
                contextHolder = transform.parent.parent.GetComponent<ContextHolder>();
                context = (contextHolder.Context as RocketUpgradeableComponentContext);
            }
            else
            {
                temp = (contextHolder.Context as RocketUpgradeableComponentContext);
                // A different ComponentName means the holder now serves another component. The
                // panel then snaps off-screen without animation, and the rising-edge tracker is
                // reset.
                if (!temp.ComponentName.Equals(context.ComponentName))
                {
                    context = temp;
                    rect.anchoredPosition = animFrom;
                    lastCanUpgrade = true;
                    context = temp;
                }
                else
                {
                    // Only a false-to-true change of CanUpgrade while the panel is fully shown
                    // zeroes the timer. lastCanUpgrade is then updated, so this fires once per
                    // change.
                    if (lastCanUpgrade != context.CanUpgrade && context.CanUpgrade && rect.anchoredPosition == basePos)
                    {
                        runningTime = 0f;
                    }
                    lastCanUpgrade = context.CanUpgrade;
                }
            }
            Button.interactable = !context.IsLocked;
            // A locked component keeps the timer at zero, so a shown panel slides out on this
            // frame. A panel slid in while locked leaves again as soon as it arrives.
            if (context.IsLocked)
            {
                runningTime = 0f;
            }
            // The countdown runs only while the panel sits exactly at basePos, so it pauses during
            // slides and while the panel is hidden. Reaching zero starts the 0.4s slide-out unless
            // a tween is running.
            if (rect.anchoredPosition == basePos)
            {
                runningTime -= UnityEngine.Time.deltaTime;
                if (runningTime <= 0f && !animRunning)
                {
                    AnimOut();
                }
            }
        }
    }
}
