/*
 * Tweens one background layer, picked by BackgroundId's enum index into the setter's Backgrounds
 * array, to the local position Move scaled by the layout factor, starting after Delay and lasting
 * Duration.
 */
using DG.Tweening;
using Slash.Unity.DataBind.Core.Presentation;
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket {
  public class RocketAnimationBackground : RocketAnimationBase {
    /// <summary>
    /// These values are used as indexes into Backgrounds, so their order must match that array's
    /// order.
    /// </summary>
    public enum Background {
      StaticBG1,
      StaticBG2,
      FadingBG,
      StaticFG1,
      StaticFG2,
      Max
    }

    public Background BackgroundId;

    private RawImage tilingImage;

    public Vector3 Move = Vector3.zero;

    public override void StopAnim() {
      base.StopAnim();
      tilingImage = null;
    }

    protected override Sequence playAnim() {
      Sequence newAnim = DOTween.Sequence();
      newAnim
        .Insert(Delay, animationSetter.Backgrounds[(int)BackgroundId].DOLocalMove(Move * animationSetter.LayoutScaleFactor, Duration)
        .SetEase(AnimEase));
      return newAnim;
    }
  } // class
} // namespace
