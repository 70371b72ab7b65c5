/*
 * Sets this RectTransform's height to the bound double, narrowed to float, and leaves the width
 * unchanged. As a sizeDelta, the value adds to any anchor-defined size.
 */
using Slash.Unity.DataBind.Foundation.Setters;
using UnityEngine;

namespace IdleRocket
{
	public class FlightAreaHeightSetter : SingleSetter<double>
    {
        private RectTransform rect;

        private void Awake()
        {
            base.Awake();
            rect = GetComponent<RectTransform>();
        }

        protected override void OnValueChanged(double newValue)
        {
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, (float)newValue);
        }
    }
}
