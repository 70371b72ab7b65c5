/*
 * Sets only the alpha of TargetImage from the bound bool, TrueAlpha or FalseAlpha, and keeps its
 * current red, green and blue.
 */
using Slash.Unity.DataBind.Foundation.Setters;
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket
{
	public class DependencyAlphaSetter : SingleSetter<bool>
    {
        public float TrueAlpha;
        public float FalseAlpha;
        public Image TargetImage;

        protected override void OnValueChanged(bool newValue)
        {
            Color color = new Color(TargetImage.color.r, TargetImage.color.g, TargetImage.color.b, newValue ? TrueAlpha : FalseAlpha);
            TargetImage.color = color;
        }
    }
}
