/*
 * Sets TargetTransform to a uniform scale equal to the bound float, so 2 gives (2, 2, 2).
 */
using Slash.Unity.DataBind.Foundation.Setters;
using UnityEngine;

namespace IdleRocket
{
    public class ScaleSetter : SingleSetter<float>
    {
        public Transform TargetTransform;

        protected override void OnValueChanged(float newValue)
        {
            TargetTransform.localScale = Vector3.one * newValue;
        }
    }
}
