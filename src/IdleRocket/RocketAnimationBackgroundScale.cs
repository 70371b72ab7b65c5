/*
 * Scales one background layer, chosen by this class's own enum index into the setter's
 * Backgrounds, from one to Scale over Duration after Delay. A callback appended at the end snaps
 * it back to one.
 */
using DG.Tweening;
using Slash.Unity.DataBind.Core.Presentation;
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket {
  public class RocketAnimationBackgroundScale : RocketAnimationBase {
    /// <summary>
    /// Keeps the same order as RocketAnimationBackground.Background, since both cast to the same
    /// array indexes.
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

    public Vector3 Scale = Vector3.zero;

    public override void StopAnim() {
      base.StopAnim();
      tilingImage = null;
    }

    protected override Sequence playAnim() {
      // Resetting first makes each play start from unit scale.
      animationSetter.Backgrounds[(int)BackgroundId].localScale = Vector3.one;
      Sequence newAnim = DOTween.Sequence();
      newAnim
        .Insert(Delay, animationSetter.Backgrounds[(int)BackgroundId].DOScale(Scale, Duration)
        .SetEase(AnimEase));
      newAnim.AppendCallback(() => {
        animationSetter.Backgrounds[(int)BackgroundId].localScale = Vector3.one;
      });
      return newAnim;
    }
  } // class
} // namespace
