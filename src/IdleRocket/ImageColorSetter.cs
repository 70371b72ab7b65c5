/*
 * Colors the Image on this object NormalColor when the bound bool is true and FailColor when it is
 * false. The Image is looked up once, in Awake, on this same object.
 */
using Slash.Unity.DataBind.Foundation.Setters;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket
{
	public class ImageColorSetter : SingleSetter<bool>
    {
        public Color NormalColor;
        public Color FailColor;

        private Image image;
        private List<Transform> childs;

        public void Awake()
        {
            base.Awake();
            image = GetComponent<Image>();
        }

        protected override void OnValueChanged(bool newValue)
        {
            if (newValue)
            {
                image.color = NormalColor;
            }
            else
            {
                image.color = FailColor;
            }
        }
    }
}
