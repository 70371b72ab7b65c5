/*
 * Stacks the child rocket parts vertically every frame, from the last child at y 0 upward. Each
 * part is sized to the preferred size of its AspectImage at the shared scale factor.
 */
using Melnovia;
using Slash.Unity.DataBind.Foundation.Setters;
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket {
  public class RocketComponentPositionSetter : GameObjectItemsSetter<LayoutGroup> {
    /// <summary>
    /// RocketAnimationSetter also reads this as its layout factor.
    /// </summary>
    public static float DEFAULT_SCALE_FACTOR = 0.4f;

    public void Update() {
      float nextPosY = 0;

      for (int i = transform.childCount - 1; i >= 0 ; --i) {
        var newPart = transform.GetChild(i) as RectTransform;
        newPart.localPosition = new Vector3(0f, nextPosY);
        var rawImage = newPart.GetComponentInChildren<AspectImage>();
        rawImage.SetScaleFactor(DEFAULT_SCALE_FACTOR);
        float rawImageHeight = rawImage.preferredHeight;
        newPart.sizeDelta = new Vector2(rawImage.preferredWidth, rawImageHeight);
        // For example, heights 50 and 80 put the last child at 0 and the child before it at 50.
        nextPosY += rawImageHeight;
      }
    }
  } // class
} // namespace
