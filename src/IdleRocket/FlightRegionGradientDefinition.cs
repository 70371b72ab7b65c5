/*
 * Plain data pair of start and end colours for one flight region gradient.
 */
using UnityEngine;

namespace IdleRocket
{
    public class FlightRegionGradientDefinition
    {
        public Color StartColor;
        public Color EndColor;
    }
}
