/*
 * Holds the game's static data, deserialized into one shared instance the first time Instance is
 * read, and offers static lookups over it. Dictionary lookups go through get and return null for
 * an unknown id. List lookups scan with FirstOrDefault and also return null when nothing matches.
 * The three fixed-key destination getters index the dictionary directly, so a missing key throws
 * KeyNotFoundException. The title lookups at the end are instance methods, called through
 * Instance.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace IdleRocket
{
	/// <summary>
	/// The game's static data, read once from the text asset "GameDefinitions" (JSON, field names as
	/// below) on first use.
	/// </summary>
	public class Definitions
	{
		/// <summary>
		/// Boost effect indexes handed to the structures as money, science and event currency boosts.
		/// </summary>
		public static class BoostType
		{
			/// <summary>
			/// These reuse BonusEffect positions: Speed is 0, Tier is 1 and
			/// PremiumMagnitudeMultiplier is 6.
			/// </summary>
			public const int Speed = (int)BonusEffect.GlobalMoney;
			public const int Tier = (int)BonusEffect.GlobalScience;
			public const int PremiumMagnitudeMultiplier = (int)BonusEffect.EventCurrency;
		}

		public List<StructureDefinition> Structures;
		public Dictionary<string, ComponentDefinition> Components;
		public Dictionary<string, List<FlightStateDefinition>> FlightStates;
		/// <summary>
		/// Keyed "Rocket", "SpaceStation", "SpaceBase" or an event type id; each list in tier order.
		/// </summary>
		public Dictionary<string, List<DestinationDefinition>> Destinations;
		public Dictionary<string, CharacterDefinition> Characters;
		public Dictionary<string, SkillDefinition> Skills;
		public Dictionary<string, ResourceDefinition> Resources;
		public Dictionary<string, LeaderboardDefinition> Leaderboards;
		public Dictionary<string, EventDefinition> Events;
		public Dictionary<string, EventTypeDefinition> EventTypes;
		/// <summary>
		/// Keyed by the region flown from, then the region flown to.
		/// </summary>
		public Dictionary<string, Dictionary<string, FlightRegionGradientDefinition>> FlightRegionGradients;
		/// <summary>
		/// Keyed by DestinationDefinition.BackgroundAnimId.
		/// </summary>
		public Dictionary<string, BGObjectDefinition> BGObjects;
		public Dictionary<string, ComponentVisualsDefinition> ComponentVisuals;
		public List<DestinationAchievementDefinition> DestinationAchievements;
		public List<ResourceAchievementDefinition> ResourceAchievements;
		public List<ComponentTierAchievementDefinition> ComponentTierAchievements;
		public List<MissionsCompletedAchievementDefinition> MissionsCompletedAchievements;
		public List<CrewAmountAchievementDefinition> CrewAmountAchievements;
		public List<MaxCharacterLevelAchievementDefinition> MaxCharacterLevelAchievements;
		public string FailColor;

		/// <summary>
		/// Kept for the life of the process; nothing in this class resets it.
		/// </summary>
		private static Definitions instance;
		public static Definitions Instance
		{
			get
			{
				if (instance == null)
				{
					// If the asset is missing, Load gives null and reading text throws. instance
					// then stays null, so the next read tries again.
					instance = JsonConvert.DeserializeObject<Definitions>(UnityEngine.Resources.Load<TextAsset>("GameDefinitions").text);
				}
				return instance;
			}
		}

		public static string FAIL_COLOR
		{
			// Reading Instance here loads the data if it has not been loaded yet.
			get { return Instance.FailColor; }
		}

		/// <summary>
		/// The entry with this id, or null if there is none.
		/// </summary>
		static T get<T>(Dictionary<string, T> definitions, string id) where T : class
		{
			T definition;
			// On a missing key, TryGetValue leaves default, which is null for these class types. A
			// null id makes the dictionary throw ArgumentNullException.
			definitions.TryGetValue(id, out definition);
			return definition;
		}

		public static Dictionary<string, CharacterDefinition> GetAllCharacters()
		{
			// Returns the shared dictionary itself, not a copy, so changes made by a caller are
			// seen everywhere.
			return Instance.Characters;
		}

		public static CharacterDefinition GetCharacterDefinition(string id)
		{
			return get(Instance.Characters, id);
		}

		public static ComponentDefinition GetComponentDefinition(string id)
		{
			return get(Instance.Components, id);
		}

		/// <summary>
		/// Ids of the components of this type, the starting one first.
		/// </summary>
		public static IEnumerable<string> GetComponentsForType(string type)
		{
			// Matches ComponentType exactly and case-sensitively, and yields keys in the
			// dictionary's enumeration order. The query is deferred, so it runs again on each
			// enumeration.
			return Instance.Components.Where(x => x.Value.ComponentType.Equals(type)).Select(x => x.Key);
		}

		public static DestinationDefinition GetDestinationDefinition(string id)
		{
			// Searches every list, event-type lists included, and returns the first match in
			// dictionary order, then list order.
			return Instance.Destinations.Values.SelectMany(x => x).FirstOrDefault(x => x.DestinationId.Equals(id));
		}

		public static List<DestinationDefinition> GetRocketDestinationDefinitions()
		{
			// Throws if the key is absent, unlike the event-type lookup, which returns null.
			return Instance.Destinations["Rocket"];
		}

		public static List<DestinationDefinition> GetSpaceStationDestinationDefinitions()
		{
			return Instance.Destinations["SpaceStation"];
		}

		public static List<DestinationDefinition> GetSpaceBaseDestinationDefinitions()
		{
			return Instance.Destinations["SpaceBase"];
		}

		public static List<DestinationDefinition> GetEventDestinationDefinitions(string eventTypeId)
		{
			// Event type ids share the Destinations dictionary with the three fixed structure
			// keys.
			return get(Instance.Destinations, eventTypeId);
		}

		public static List<FlightStateDefinition> GetFlightStateDefinitions(string id)
		{
			return get(Instance.FlightStates, id);
		}

		public static FlightRegionGradientDefinition GetFlightRegionGradientDefinition(string from, string to)
		{
			// Returns null when either the from-region or the to-region is absent.
			Dictionary<string, FlightRegionGradientDefinition> gradients = get(Instance.FlightRegionGradients, from);
			return gradients == null ? null : get(gradients, to);
		}

		public static BGObjectDefinition GetBGObjectDefinition(string backgroundAnimId)
		{
			return get(Instance.BGObjects, backgroundAnimId);
		}

		public static ComponentVisualsDefinition GetComponentVisualsDefinition(string componentId)
		{
			return get(Instance.ComponentVisuals, componentId);
		}

		public static StructureDefinition GetStructureDefinition(string id)
		{
			// A linear scan that returns the first structure with this id, or null.
			return Instance.Structures.FirstOrDefault(x => x.StructureId.Equals(id));
		}

		public static List<StructureDefinition> GetStructureDefinitions()
		{
			return Instance.Structures;
		}

		public static SkillDefinition GetSkillDefinition(string id)
		{
			return get(Instance.Skills, id);
		}

		public static ResourceDefinition GetResourceDefinition(string id)
		{
			return get(Instance.Resources, id);
		}

		public static LeaderboardDefinition GetLeaderboardDefinition(string id)
		{
			return get(Instance.Leaderboards, id);
		}

		public static EventDefinition GetEvent(string id)
		{
			return get(Instance.Events, id);
		}

		public static Dictionary<string, EventDefinition> GetEvents()
		{
			return Instance.Events;
		}

		public static EventTypeDefinition GetEventType(string id)
		{
			return get(Instance.EventTypes, id);
		}

		public static List<DestinationAchievementDefinition> GetDestinationAchievementDefinitions()
		{
			return Instance.DestinationAchievements;
		}

		public static List<ResourceAchievementDefinition> GetResourceAchievementDefinitions()
		{
			return Instance.ResourceAchievements;
		}

		public static List<ComponentTierAchievementDefinition> GetComponentTierAchievementDefinitions()
		{
			return Instance.ComponentTierAchievements;
		}

		public static List<MissionsCompletedAchievementDefinition> GetMissionsCompletedDefinitions()
		{
			return Instance.MissionsCompletedAchievements;
		}

		public static List<CrewAmountAchievementDefinition> GetCrewAmountAchievementDefinitions()
		{
			return Instance.CrewAmountAchievements;
		}

		public static List<MaxCharacterLevelAchievementDefinition> GetMaxCharacterLevelAchievementDefinitions()
		{
			return Instance.MaxCharacterLevelAchievements;
		}

		public ResourceAchievementDefinition GetResourceAchievement(string title)
		{
			// These read this object's lists, so call them as
			// Definitions.Instance.GetResourceAchievement(title). Titles match exactly and the
			// first match wins.
			return ResourceAchievements.FirstOrDefault(x => x.AchievementTitle.Equals(title));
		}

		public ComponentTierAchievementDefinition GetComponentTierAchievement(string title)
		{
			return ComponentTierAchievements.FirstOrDefault(x => x.AchievementTitle.Equals(title));
		}

		public DestinationAchievementDefinition GetDestinationAchievement(string title)
		{
			return DestinationAchievements.FirstOrDefault(x => x.AchievementTitle.Equals(title));
		}

		public MissionsCompletedAchievementDefinition GetMissionCompletedAchievement(string title)
		{
			return MissionsCompletedAchievements.FirstOrDefault(x => x.AchievementTitle.Equals(title));
		}

		public CrewAmountAchievementDefinition GetCrewAmountAchievement(string title)
		{
			return CrewAmountAchievements.FirstOrDefault(x => x.AchievementTitle.Equals(title));
		}

		public MaxCharacterLevelAchievementDefinition GetMaxCharacterLevelAchievement(string title)
		{
			return MaxCharacterLevelAchievements.FirstOrDefault(x => x.AchievementTitle.Equals(title));
		}
	}
}
