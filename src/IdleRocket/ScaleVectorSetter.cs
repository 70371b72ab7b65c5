/*
 * Copies the bound Vector3 straight into TargetTransform's local scale, so the axes can differ.
 */
using Slash.Unity.DataBind.Foundation.Setters;
using UnityEngine;

namespace IdleRocket
{
    public class ScaleVectorSetter : SingleSetter<Vector3>
    {
        public Transform TargetTransform;

        protected override void OnValueChanged(Vector3 newValue)
        {
            TargetTransform.localScale = newValue;
        }
    }
}
