/*
 * Plain data for one flight stage: height range, duration, rocket animation, resource multipliers
 * and rewards.
 */
using System.Collections.Generic;

namespace IdleRocket
{
    public class FlightStateDefinition
    {
        public string StateName;
        public double StartHeight;
        public double EndHeight;
        public Dictionary<string, double> ResourceMultipliers;
        public double Duration;
        public string RocketAnimation;
        public Dictionary<string, double> Rewards;

        public FlightStateDefinition() { }

        /// <summary>
        /// Copies the scalar values, but both dictionaries are assigned by reference, so the copy
        /// and the source share the same multiplier and reward instances.
        /// </summary>
        public FlightStateDefinition(FlightStateDefinition state)
        {
            StateName = state.StateName;
            StartHeight = state.StartHeight;
            EndHeight = state.EndHeight;
            Duration = state.Duration;
            ResourceMultipliers = state.ResourceMultipliers;
            RocketAnimation = state.RocketAnimation;
            Rewards = state.Rewards;
        }
    }
}
