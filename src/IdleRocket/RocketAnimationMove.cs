/*
 * Tweens the setter's ScaleRoot to Move times the layout factor. For example, (0, 100, 0) at
 * factor 0.4 becomes (0, 40, 0).
 */
using DG.Tweening;
using Slash.Unity.DataBind.Core.Presentation;
using UnityEngine;

namespace IdleRocket {
  public class RocketAnimationMove : RocketAnimationBase {
    public Vector3 Move = Vector3.zero;

    protected override Sequence playAnim() {
      Sequence newAnim = DOTween.Sequence();
      newAnim
        .Insert(Delay, animationSetter.ScaleRoot.DOLocalMove(Move * animationSetter.LayoutScaleFactor, Duration)
        .SetEase(AnimEase));
      return newAnim;
    }
  } // class
} // namespace
