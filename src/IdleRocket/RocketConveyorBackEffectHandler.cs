using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket {
  /// <summary>
  /// Scrolls the conveyor background texture horizontally.
  /// </summary>
  public class RocketConveyorBackEffectHandler : RocketScrollEffectHandler {
    public override string SpriteName {
      get {
        return "TilingBGs/ConveyorBack";
      }
    }

    /*
     * Scroll texture by animating the texture rectangle outside of the 0..1 range
     */
    protected override void updateUV(RectTransform part, RawImage rawImage, float speed) {
      Vector2 newPartSize = (part.transform as RectTransform).sizeDelta;
      var uvRect = rawImage.uvRect;
      // Width and height are kept at 1 so the texture is shown once, without tiling or stretching.
      // Only x drifts, and the texture wraps as x leaves the 0 to 1 range.
      uvRect.width = 1;
      uvRect.height = 1;
      uvRect.y = 0;
      uvRect.x -= speed;
      rawImage.uvRect = uvRect;
    }
  } // class
} // namespace
