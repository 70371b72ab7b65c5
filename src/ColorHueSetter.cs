/*
 * Pushes each bound double into the _Hue float of this object's Image material, which is looked up
 * once and cached.
 */
using Slash.Unity.DataBind.Foundation.Setters;
using UnityEngine;
using UnityEngine.UI;

public class ColorHueSetter : SingleSetter<double> {
  private Material material;

  protected override void OnValueChanged(double newValue) {
    if (material == null) {
      material = GetComponent<Image>().material;
    }
    material.SetFloat("_Hue", (float)newValue);
  }
} // class
