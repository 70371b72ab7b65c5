using System.Collections.Generic;
using Newtonsoft.Json;

namespace IdleRocket
{
	/// <summary>
	/// The game part of the save, stored by Newtonsoft. Slots[i] belongs to IdleRocketGame.Structures[i].
	/// </summary>
	public class IdleRocketSave
	{
		public List<LaunchSlot> Slots = new List<LaunchSlot>();
		public Dictionary<string, double> Resources;
		// Legacy amounts, moved into Resources on load.
		public double Money;
		public double Science;
		public double MaxMoney;
		public double MaxScience;
		public double MaxPrestigeScore;
		public int MaxTierRocket;
		public int MaxTierSpaceStation;
		public int MaxTierSpaceBase;
		public string MaxRocketMoneyDestination = "RocketMoney01";
		public string MaxSpaceStationScienceDestination = "SpaceStationScience01";
		public string MaxSpaceBaseMoneyDestination = "SpaceBaseMoney01";
		public int MissionsCompleted;
		public string CurrentEvent;
		public string AnnouncedEvent;
		public string CurrentWheel;
		public string Language;
		public bool MusicEnabled;
		public bool SoundEnabled;

		public class LaunchSlot
		{
			public string StructureId;
			public string Destination;
			public string MissionDestination;
			/// <summary>
			/// Seconds into the current flight; above 0 means in flight.
			/// </summary>
			public double Elapsed;
			public double MaxHeightReached;
			public double MissionHeight;
			public double MissionIncome;
			public List<StructureComponent> Components = new List<StructureComponent>();
			/// <summary>
			/// Character ids per crew slot, "None" for an empty one.
			/// </summary>
			public List<string> AssignedCrew = new List<string>();
			public List<string> UnlockedDestinations = new List<string>();
			public List<TierUpgradeLockedComponent> TierUpgradeLockedComponents = new List<TierUpgradeLockedComponent>();

			[JsonIgnore]
			public bool IsRocket { get { return Definitions.GetStructureDefinition(StructureId).Type.Equals("Rocket"); } }
			[JsonIgnore]
			public bool IsSpaceStation { get { return Definitions.GetStructureDefinition(StructureId).Type.Equals("SpaceStation"); } }
			[JsonIgnore]
			public bool IsSpaceBase { get { return Definitions.GetStructureDefinition(StructureId).Type.Equals("SpaceBase"); } }
			[JsonIgnore]
			public bool IsEvent { get { return Definitions.GetStructureDefinition(StructureId).IsEventStructure; } }
			[JsonIgnore]
			public bool MissionAvailable { get { return MissionDestination != null; } }
		}

		public class StructureComponent
		{
			public string ComponentId;
			/// <summary>
			/// Tier 0 means not built yet.
			/// </summary>
			public int Tier;
			public int Level;

			public StructureComponent()
			{
			}

			public StructureComponent(string componentId, int level)
			{
				ComponentId = componentId;
				Level = level;
			}
		}

		public class TierUpgradeLockedComponent
		{
			public string ComponentId;
			/// <summary>
			/// Seconds left until the tier upgrade ends.
			/// </summary>
			public double TimeLockInSeconds;
			public double TotalTimeLockInSeconds;

			public TierUpgradeLockedComponent()
			{
			}

			public TierUpgradeLockedComponent(string componentId, double timeLockInSeconds)
			{
				ComponentId = componentId;
				TimeLockInSeconds = timeLockInSeconds;
				TotalTimeLockInSeconds = timeLockInSeconds;
			}
		}
	}
}
