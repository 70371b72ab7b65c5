/*
 * When its bound flag becomes true, stops any fall sequence on the linked BGObjectAnimationSetter
 * and clears its running flag. It then puts the object at the horizontal centre, a quarter of the
 * screen height above the top.
 */
using Melnovia;
using DG.Tweening;
using Slash.Unity.DataBind.Core.Presentation;
using Slash.Unity.DataBind.Foundation.Setters;
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket
{
    public class BGObjectAnimationResetter : SingleSetter<bool>
    {
        public BGObjectAnimationSetter AnimationSetter;

        protected override void OnValueChanged(bool newValue)
        {
            if(newValue)
            {
                if(AnimationSetter.RunningSequence != null)
                {
                    AnimationSetter.RunningSequence.Kill();
                    AnimationSetter.RunningSequence = null;
                    AnimationSetter.GetContext().AnimationRunning = false;
                }
                // Rect size times the canvas scale factor gives the screen size; for a 1000-high
                // rect at scale 1, y becomes 1250.
                float height = DpCanvasScaler.CurrentScaleFactor*transform.root.GetComponent<RectTransform>().rect.height;
                float width = DpCanvasScaler.CurrentScaleFactor*transform.root.GetComponent<RectTransform>().rect.width;
                transform.position = new Vector3(width/2f, height+height/4f, 0);
            }
        }
    }
}
