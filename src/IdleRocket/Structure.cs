/*
 * Contract through which game code and UI contexts reach a structure. The map, background object
 * and structure list contexts read its destination, flight state, components and income figures.
 * Callers drive it through Update and the destination, mission, crew and tier methods. Update's
 * three boosts default to 1 when omitted.
 */
using System;
using System.Collections.Generic;
using static IdleRocket.IdleRocketSave;

namespace IdleRocket
{
	/// <summary>
	/// A structure (rocket, space station, space base or event structure) as the game and the screens
	/// see it. StructureModel implements it.
	/// </summary>
	public interface Structure
	{
		IdleRocketGame Game { get; }
		LaunchSlot Slot { get; }
		int SlotIdx { get; set; }
		List<StructureComponent> Components { get; }
		DestinationDefinition CurrentDestinationDefinition { get; }
		FlightStateDefinition CurrentStateDefinition { get; }
		double CurrentHeight { get; }
		float CurrentSpeedMultiplier { get; }
		bool ForcePremiumUpdate { get; set; }
		bool IsAutostart { get; }
		bool IsBusy { get; }
		bool ManualStart { get; }
		bool ReachedDestination { get; }
		Dictionary<string, StructureResource> StructureResources { get; }

		void Update(float elapsed, float moneyBoost = 1, float scienceBoost = 1, float eventCurrencyBoost = 1);
		void SetNewDestination(string newDestination);
		void RemoveMission();
		void AttachMission(bool isTutorialMission);
		StructureDefinition GetStructureDefinition();
		string GetResource1();
		string GetResource2();
		/// <summary>
		/// StructureContext divides this by CalculateTotalTime to show income per unit of time.
		/// </summary>
		double CalcFullCycleIncome();
		double CalcFullCycleIncomeForDestination(DestinationDefinition destination);
		double CalculateTotalTime();
		double CalculateTotalTimeForDestination(DestinationDefinition destination, double expectedRange);
		double CalculateRange(ref string emptyResource, DestinationDefinition destination = null, List<FlightStateDefinition> states = null, Dictionary<string, StructureResource> resources = null);
		Tuple<List<FlightStateDefinition>, DestinationDefinition> GenerateEventDestination(string baseDestination);
		double GetCrewInfluenceForResource(string resource);
		double GetUpgradedAttribute(string attribute);
		/// <summary>
		/// MapContext builds one flight area per returned state.
		/// </summary>
		List<FlightStateDefinition> GetCurrentStateDefinitions();
		void InstantTierUpgrade(StructureComponent component);
		void AssignCrew(int crewIndex, string characterId);
		void UnassignCrew(int crewIndex, string characterId);
		void UpdateStats();
		void UpdateDestinationLeaderboards();
	}
}
