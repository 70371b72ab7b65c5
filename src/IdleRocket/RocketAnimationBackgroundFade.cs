/*
 * Tweens a background layer's material _Alpha float to FadeTarget, after first setting the layer's
 * parent scale back to one.
 */
using DG.Tweening;
using Slash.Unity.DataBind.Core.Presentation;
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket {
  public class RocketAnimationBackgroundFade : RocketAnimationBase {
    public RocketAnimationBackground.Background BackgroundId;

    public float FadeTarget = 1f;

    protected override Sequence playAnim() {
      Sequence newAnim = DOTween.Sequence();

      var bg = animationSetter.Backgrounds[(int)BackgroundId].GetComponent<Image>();
      animationSetter.Backgrounds[(int)BackgroundId].parent.localScale = Vector3.one;
      var mat = bg.material;
      // Starting from the opposite value means FadeTarget 1 tweens from 0 to 1, and FadeTarget 0
      // tweens from 1 to 0.
      mat.SetFloat("_Alpha", 1 - FadeTarget);
      newAnim.Insert(Delay, mat.DOFloat(FadeTarget, "_Alpha", Duration).SetEase(AnimEase));

      return newAnim;
    }
  } // class
} // namespace
