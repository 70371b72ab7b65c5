/*
 * Swaps TargetImage's sprite between TrueImage and FalseImage as the bound bool changes; a null
 * sprite field is assigned as it is.
 */
using Slash.Unity.DataBind.Foundation.Setters;
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket
{
	public class DependencyImageSetter : SingleSetter<bool>
    {
        public Sprite TrueImage;
        public Sprite FalseImage;
        public Image TargetImage;

        protected override void OnValueChanged(bool newValue)
        {
            TargetImage.sprite = newValue ? TrueImage : FalseImage;
        }
    }
}
