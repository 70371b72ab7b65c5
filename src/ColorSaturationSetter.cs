/*
 * Writes each bound double into the _Saturation float of this object's Image material, looked up
 * and cached on first change.
 */
using Slash.Unity.DataBind.Foundation.Setters;
using UnityEngine;
using UnityEngine.UI;

public class ColorSaturationSetter : SingleSetter<double> {
  private Material material;

  protected override void OnValueChanged(double newValue) {
    if (material == null) {
      material = GetComponent<Image>().material;
    }
    material.SetFloat("_Saturation", (float)newValue);
  }
} // class
