/*
 * Static description of a flight destination whose durations and rewards are stored raw and scaled
 * when read. Duration getters multiply by a remote GlobalDurationFactor read on every access, and
 * the reward getters multiply by a per-tier income factor parsed once from a remote string and
 * cached for all instances. CloneForMission divides those factors back out so the clone stores raw
 * values and its getters apply each factor only once.
 */
using System;
using Melnovia;

namespace IdleRocket
{
    public class DestinationDefinition
    {
        public string DestinationId;
        public string Title;
        public string LandingAnim;
        public string BackgroundAnimId;
        public string EventId;
        public string FlightStateDefinitionId;
        public int Tier;
        public double Factor;
        public string IncomeType;
        public double Distance;
        public string TargetGraphic;
        public string MapDiscoveredGraphic;
        public string MapUndiscoveredGraphic;
        public string GroundGraphic;
        public string DestinationType;
        public string[] NextDestinationIDs;
        public bool IsMission;


        /// <summary>
        /// Defaults used unless the loaded data sets other values; CloneForMission copies them.
        /// </summary>
        public double AccelerationPhaseStart = 0.4;
        public double DecelerationPhaseStart = 0.8;


        /// <summary>
        /// Read from remote config on each access; zero, negative or missing values count as 1.
        /// </summary>
        public double GlobalDurationFactor
        {
            get
            {
                double factor = Constants.Instance.GetRemoteDouble("GlobalDurationFactor", false, true);
                return factor <= 0 ? 1 : factor;
            }
        }

        private double minDuration;
        public double MinDuration { get { return minDuration * GlobalDurationFactor; } set { minDuration = value; } }

        private double maxDuration;
        public double MaxDuration { get { return maxDuration * GlobalDurationFactor; } set { maxDuration = value; } }

        /// <summary>
        /// Static cache shared by every destination; stays null until the first read parses it
        /// successfully.
        /// </summary>
        private static double[] GlobalIncomeFactors;
        public double GlobalIncomeFactor
        {
            get
            {
                if (GlobalIncomeFactors == null)
                {
                    string incomeFactorStr = Constants.Instance.GetRemoteString("GlobalIncomeFactorString", false, true);
                    // Semicolon-separated, one factor per tier: "1;1.5;2" gives tier 1 a factor of
                    // 1.5.
                    string[] incomeFactors = incomeFactorStr.Split(';');
                    double[] factors = new double[incomeFactors.Length];
                    for (int i = 0; i < factors.Length; ++i)
                    {
                        // Parsed with the invariant culture, and an entry that cannot be parsed
                        // throws before the array is stored, so the next call parses again.
                        factors[i] = double.Parse(incomeFactors[i], System.Globalization.CultureInfo.InvariantCulture);
                    }
                    GlobalIncomeFactors = factors;
                }
                // A tier past the end, or a negative tier, uses the last factor, so with three
                // entries tier 5 uses the third.
                if (Tier >= 0 && Tier < GlobalIncomeFactors.Length)
                {
                    return GlobalIncomeFactors[Tier];
                }
                return GlobalIncomeFactors[GlobalIncomeFactors.Length - 1];
            }
        }

        private double money;
        public double Money { get { return money * GlobalIncomeFactor; } set { money = value; } }

        private double science;
        public double Science { get { return science * GlobalIncomeFactor; } set { science = value; } }

        private double income;
        public double Income { get { return income * GlobalIncomeFactor; } set { income = value; } }

        /// <summary>
        /// The copy's raw duration and money come from dividing out the factors: raw MinDuration
        /// 100 with factor 2 reads as 200, 200 / 2 stores 100, and the copy reads 200 again.
        /// NextDestinationIDs is cleared and IsMission set.
        /// </summary>
        public static DestinationDefinition CloneForMission(DestinationDefinition original)
        {
            DestinationDefinition mission = new DestinationDefinition()
            {
                DestinationId = original.DestinationId,
                Title = original.Title,
                BackgroundAnimId = original.BackgroundAnimId,
                EventId = original.EventId,
                FlightStateDefinitionId = original.FlightStateDefinitionId,
                Tier = original.Tier,
                MinDuration = original.MinDuration / original.GlobalDurationFactor,
                MaxDuration = original.MaxDuration / original.GlobalDurationFactor,
                AccelerationPhaseStart = original.AccelerationPhaseStart,
                DecelerationPhaseStart = original.DecelerationPhaseStart,
                Factor = original.Factor,
                IncomeType = original.IncomeType,
                Money = original.Money / original.GlobalIncomeFactor,
                Science = original.Science / original.GlobalIncomeFactor,
                Distance = original.Distance,
                TargetGraphic = original.TargetGraphic,
                MapDiscoveredGraphic = original.MapDiscoveredGraphic,
                MapUndiscoveredGraphic = original.MapUndiscoveredGraphic,
                GroundGraphic = original.GroundGraphic,
                DestinationType = original.DestinationType,
                NextDestinationIDs = null,
                IsMission = true
            };
            return mission;
        }
    }
}
