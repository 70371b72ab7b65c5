/*
 * Defers a click until the first frame on which UpgradeTextAnimator is active in the hierarchy;
 * until then the request stays pending. It then pulses this object to 1.1 scale and back over 0.2s
 * and calls the animator's OnClick with DoAnim switched off for that call only.
 */
using DG.Tweening;
using UnityEngine;

namespace IdleRocket
{
	public class IapUpgradeAnimation : MonoBehaviour
    {
        public OnButtonClickedTextAnimationWithTargetRocketStat UpgradeTextAnimator;
        private bool triggerNextFrame;

        public void OnClick()
        {
            triggerNextFrame = true;
        }

        public void Update()
        {
            if (triggerNextFrame && UpgradeTextAnimator.transform.gameObject.activeInHierarchy)
            {
                var s = DOTween.Sequence();
                s.Append(transform.DOScale(new Vector3(1.1f, 1.1f, 1.1f), 0.1f));
                s.Append(transform.DOScale(Vector3.one, 0.1f));
                UpgradeTextAnimator.DoAnim = false;
                UpgradeTextAnimator.OnClick();
                UpgradeTextAnimator.DoAnim = true;
                triggerNextFrame = false;
            }
        }
    }
}
