/*
 * Tints an Image with a gradient chosen by a bound pair of strings naming a flight region. On each
 * change it finds the structure context through a ContextHolder three levels up, looks the
 * gradient up in Definitions and shows its start color. While running, Update blends from the
 * start color to the end color by how far the model's current height lies between the current
 * state's start and end heights.
 */
using Slash.Unity.DataBind.Core.Presentation;
using Slash.Unity.DataBind.Foundation.Setters;
using Tuple = System.Tuple<string, string>;
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket {
  public class FlightRegionGradientColorSetter : ComponentSingleSetter<Image, Tuple> {
    public ContextHolder Holder;
    private StructureContext structure;
    private FlightRegionGradientDefinition currentGradient;

    private bool isRunning = false;
    private double progress = 0;
    private Color startColor = Color.clear;
    private Color endColor = Color.clear;

    protected override void OnValueChanged(Tuple flightRegion) {
      if (flightRegion == null) {
        return;
      }
      if (Holder == null) {
        Holder = transform.parent.parent.parent.GetComponent<ContextHolder>();
      }
      if (structure != Holder.Context) {
        structure = Holder.Context as StructureContext;
      }
      currentGradient = Definitions.GetFlightRegionGradientDefinition(flightRegion.Item1, flightRegion.Item2);
      if (currentGradient == null) {
        // With no gradient defined, both colors become transparent.
        startColor = Color.clear;
        endColor = Color.clear;
      } else {
        startColor = currentGradient.StartColor;
        endColor = currentGradient.EndColor;
      }
      Target.color = startColor;
      // When the second string is "Ground", blending stops and the Image keeps the start color.
      isRunning = !flightRegion.Item2.Equals("Ground");
    }

    private void Update() {
      if (!isRunning) {
        return;
      }
      // With start height 100, end height 300 and current height 250, progress is 150 / 200 =
      // 0.75.
      progress = (structure.Model.CurrentHeight - structure.Model.CurrentStateDefinition.StartHeight) / (structure.Model.CurrentStateDefinition.EndHeight - structure.Model.CurrentStateDefinition.StartHeight);
      Target.color = Color.Lerp(startColor, endColor, (float)progress);
    }
  } // class
} // namespace
