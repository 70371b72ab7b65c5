/*
 * Puts a rocket display into a starting layout when played as an animation. It places and scales
 * MoveRoot, sets each of the five background layers' parents to the layout factor, and gives each
 * non-fading layer that has a sprite a white color and that sprite's pixel size. It then places
 * every layer at its configured position times the factor, and StopAnim has nothing to undo.
 */
using UnityEngine;

namespace IdleRocket {
  public class RocketAnimationSetup : MonoBehaviour, PlayableAnim {
    public Vector3 Position;

    public Vector3 Background1Position;
    public Vector3 Background2Position;
    public Vector3 FadingBackgroundPosition;
    public Vector3 Foreground1Position;
    public Vector3 Foreground2Position;

    public Vector3 Scale = Vector3.one;

    public void StopAnim() {
    }

    public void PlayAnim(RocketAnimationSetter animation, float startTime) {
      float factor = animation.LayoutScaleFactor;
      animation.MoveRoot.localPosition = Position * factor;
      animation.MoveRoot.localScale = Scale;
      // The two-argument constructor leaves z at zero.
      Vector3 scaleVec = new Vector3(factor, factor);
      // Five matches the entries before Max in the Background enum, so Backgrounds needs at least
      // five elements.
      for (int i = 0; i < 5; i++) { // split backgrounds
        animation.Backgrounds[i].parent.localScale = scaleVec;
        var bg = animation.Backgrounds[i].GetComponent<UnityEngine.UI.Image>();
        var sprite = bg.sprite;
        // The fading layer keeps its own color and size.
        if (sprite != null && i != (int)RocketAnimationBackground.Background.FadingBG) {
          bg.color = Color.white;
          bg.rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
        }
      }
      // At factor 0.4, a Background1Position of (0, 500, 0) places the layer at (0, 200, 0).
      animation.Backgrounds[(int)RocketAnimationBackground.Background.StaticBG1].localPosition = Background1Position * factor;
      animation.Backgrounds[(int)RocketAnimationBackground.Background.StaticBG2].localPosition = Background2Position * factor;
      animation.Backgrounds[(int)RocketAnimationBackground.Background.FadingBG].localPosition = FadingBackgroundPosition * factor;
      animation.Backgrounds[(int)RocketAnimationBackground.Background.StaticFG1].localPosition = Foreground1Position * factor;
      animation.Backgrounds[(int)RocketAnimationBackground.Background.StaticFG2].localPosition = Foreground2Position * factor;
    }
  } // class
} // namespace
