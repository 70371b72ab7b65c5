/*
 * Tweens the setter's ScaleRoot to Scale over Duration after Delay; Scale is not multiplied by the
 * layout factor.
 */
using DG.Tweening;
using Slash.Unity.DataBind.Core.Presentation;
using UnityEngine;

namespace IdleRocket {
  public class RocketAnimationScale : RocketAnimationBase {
    public Vector3 Scale = Vector3.one;

    protected override Sequence playAnim() {
      Sequence newAnim = DOTween.Sequence();
      newAnim
        .Insert(Delay, animationSetter.ScaleRoot.DOScale(Scale, Duration)
        .SetEase(AnimEase));
      return newAnim;
    }
  } // class
} // namespace
