/*
 * Simulates one saved launch slot's structure through its flights. It binds to
 * `game.SaveData.Slots[SlotIdx]` and builds per-resource capacity from component tiers and levels,
 * crew influence and the structure-kind command bonus. It then walks the destination's ordered
 * flight states to find how high those resources can carry it (its range). `Update` splits elapsed
 * time into 0.04 s slices for the subclass's `updateInternal`, pays whole cycles as lump income
 * when the slot autostarts, and drives the tap speed multiplier, the random supernova timer and
 * the tier-upgrade lock timers. Missions clone an unlocked destination and rescale its states to a
 * generated height and income. `StructureResources` must be filled before `CalcCrewInfluence`
 * runs, because crew-influence keys are copied from it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using static IdleRocket.IdleRocketSave;
using Melnovia;
using static IdleRocket.CharacterManager;
using System;

namespace IdleRocket
{
	public abstract class StructureModel : Structure
	{
		/// <summary>
		/// Seconds added to `currentDuration` to form one full cycle. `ActivateSupernova` also
		/// requires at least this long into the flight and this much slack before its end.
		/// </summary>
		protected const double FADE_TIME = 2;
		/// <summary>
		/// Tap speed-up tuning. Each `OnClicked` adds `TAP_SPEED_GAIN`, up to
		/// `SPEED_MULTIPLIER_CAP`, and blocks decay for `TAP_TIME_MAX` seconds. After that,
		/// `Update` lowers the multiplier once per `SPEED_MULTIPLIER_UPDATE_TIME` step, either by
		/// `TAP_SPEED_LOSS` or by `TAP_SPEED_PERCENT_DECREASE` of its current value, never below 1.
		/// </summary>
		protected const float SPEED_MULTIPLIER_CAP = 5;
		protected const float SPEED_MULTIPLIER_UPDATE_TIME = 0.1f;
		protected const float TAP_TIME_MAX = 0.1f;
		protected const float TAP_SPEED_GAIN = 0.1f;
		protected const float TAP_SPEED_LOSS = 0.02f;
		protected const float TAP_SPEED_PERCENT_DECREASE = 0.02f;

		/// <summary>
		/// Cached height the structure can reach at the current destination. `SetNewDestination`
		/// and `updateStats` recompute it through `CalculateRange`.
		/// </summary>
		protected double range = 0;
		protected double lastHeight;
		/// <summary>
		/// Multiplier per resource name, reset to 1.0 and raised by crew bonuses in
		/// `CalcCrewInfluence`. Its keys are exactly the keys of `StructureResources`, so every
		/// lookup by resource name depends on that method having run.
		/// </summary>
		protected Dictionary<string, double> crewInfluence;
		/// <summary>
		/// Length of the current flight. `BackToStart` with `endEarly` cuts it to the time already
		/// flown, and `FullCycleDuration` and `returnDuration` both read it.
		/// </summary>
		protected double currentDuration;

		/// <summary>
		/// Leaderboard effects chosen by structure kind in `InitAchievements`, or lazily in
		/// `reduceTierUpgradeLockedTimers`. They stay null until one of those runs.
		/// </summary>
		protected LeaderboardEffectDefinition minTier;
		protected LeaderboardEffectDefinition maxMoneyDestinationUnlocked;
		protected LeaderboardEffectDefinition maxScienceDestinationUnlocked;

		/// <summary>
		/// Name of the resource that runs out before the end of the state where the range
		/// calculation stopped, or empty when the range is not cut short by a resource.
		/// </summary>
		protected string emptyResourceAtRange = string.Empty;

		/// <summary>
		/// Starts at one full step, so the first eligible `Update` may already apply decay.
		/// </summary>
		protected float speedMultiplierUpdateTimer = SPEED_MULTIPLIER_UPDATE_TIME;
		/// <summary>
		/// Counts down from `TAP_TIME_MAX` after each tap; while it is above zero the speed
		/// multiplier does not decay.
		/// </summary>
		protected float tapTime;

		/// <summary>
		/// Supernova waits in seconds. The normal gap between offers is drawn from
		/// `SupernovaTimeMin`–`Max`, the gap after an offer expires untapped from the `FailedTap`
		/// pair, and the short gap when activation conditions are not met from the `Retry` pair.
		/// </summary>
		public float SupernovaTimeMin = 30;
		public float SupernovaTimeMax = 120;
		public float SupernovaFailedTapTimeMin = 15;
		public float SupernovaFailedTapTimeMax = 40;
		public float SupernovaRetryTimeMin = 3;
		public float SupernovaRetryTimeMax = 7;
		/// <summary>
		/// While `ActiveSupernova` is true, `SupernovaTime` counts down the `SupernovaActiveTime`
		/// window; otherwise it counts down to the next activation attempt. `SupernovaFullTime`
		/// holds the starting value of whichever countdown is running.
		/// </summary>
		public bool ActiveSupernova;
		public float SupernovaTime;
		public float SupernovaFullTime;
		public float SupernovaActiveTime = 6;
		/// <summary>
		/// Number of seconds of game-wide per-second income that one used supernova pays out.
		/// </summary>
		public float SupernovaIncomeSeconds = 120;

		public string CurrentDestination { get; protected set; }
		public DestinationDefinition CurrentDestinationDefinition { get; protected set; }
		/// <summary>
		/// `ElementAtOrDefault` yields null once the index passes the end of the list. For example,
		/// `NextFlightStateDefinition` is null while on the last state. `currentStateDefinitions`
		/// must already be set.
		/// </summary>
		public FlightStateDefinition CurrentStateDefinition
		{
			get
			{
				return currentStateDefinitions.ElementAtOrDefault(currentStateDefinitionIndex);
			}
		}
		public FlightStateDefinition NextFlightStateDefinition
		{
			get
			{
				return currentStateDefinitions.ElementAtOrDefault(currentStateDefinitionIndex + 1);
			}
		}

		public Dictionary<string, DestinationDefinition> EventDestinations { get; protected set; }
		public DestinationDefinition CurrentEventDestination { get; protected set; }

		/// <summary>
		/// `Components` and `AssignedCrew` read straight from the saved slot, so changes to them
		/// are written into save data.
		/// </summary>
		public List<StructureComponent> Components
		{
			get
			{
				return Slot.Components;
			}
		}

		/// <summary>
		/// One reward per component, in `Slot.Components` order. `Update` re-points entry i at
		/// component i on every call, so the two lists must stay the same length and order.
		/// </summary>
		public List<UnlockVideoReward> ComponentUnlockRewards { get; private set; }
		protected int currentStateDefinitionIndex;
		protected List<FlightStateDefinition> currentStateDefinitions;

		public List<string> AssignedCrew
		{
			get
			{
				return Slot.AssignedCrew;
			}
		}

		public IdleRocketGame Game { get; protected set; }

		public bool IsAutostart { get; private set; }

		public bool ManualStart { get; protected set; }

		public bool JustStarted { get; protected set; }

		public bool StatsUpdated { get; set; }

		public double CurrentHeight { get; set; }

		public float CurrentSpeedMultiplier { get; set; }

		/// <summary>
		/// Keyed by each component's resource name. The constructor adds one entry per component,
		/// and `Dictionary.Add` throws if two components share a resource name.
		/// </summary>
		public Dictionary<string, StructureResource> StructureResources { get; private set; }

		public bool IsBusy { get; protected set; }

		public int SlotIdx { get; set; }
		public IdleRocketSave.LaunchSlot Slot { get; protected set; }
		public bool ReachedDestination { get; protected set; }

		public bool ForcePremiumUpdate { get; set; }

		public double CurrentTarget { get; protected set; }

		public double Range
		{
			get
			{
				return range;
			}
		}


		public double MaxHeightReached
		{
			get
			{
				return Slot.MaxHeightReached;
			}
		}

		public double CurrentIncome { get; protected set; }
		public bool IsOnWayBack { get; protected set; }

		/// <summary>
		/// Flight time plus the fade. For example, a `currentDuration` of 20 gives 22, so 50 s of
		/// leftover time in `Update` counts as 2 whole cycles with 6 s remaining.
		/// </summary>
		public double FullCycleDuration
		{
			get
			{
				return currentDuration + FADE_TIME;
			}
		}

		protected double returnDuration {
			get {
				return currentDuration;
			}
		}

		/// <summary>
		/// Binds to the saved slot, then builds one reward and one placeholder resource entry per
		/// component. `updateAutostart` runs only after `StructureResources` is filled, because
		/// `CalcCrewInfluence` copies its keys from it. `DeactivateSupernova(-1, -1)` schedules the
		/// first supernova attempt after a random `SupernovaTimeMin`–`Max` wait.
		/// </summary>
		public StructureModel(IdleRocketGame game, int SlotIdx)
		{
			Game = game;
			JustStarted = false;
			CurrentSpeedMultiplier = 1f;
			this.SlotIdx = SlotIdx;
			Slot = game.SaveData.Slots[SlotIdx];
			StructureResources = new Dictionary<string, StructureResource>();
			ComponentUnlockRewards = new List<UnlockVideoReward>();

			for (int i = 0; i < Slot.Components.Count; i++)
			{
				// Rewrites the saved component id to `"Cockpit1"` before the definition lookup, so
				// the lookup below uses the new id.
				if (Slot.Components[i].ComponentId.Equals("RocketCommand1"))
				{
					Slot.Components[i].ComponentId = "Cockpit1";
				}

				StructureComponent structureComponent = Slot.Components[i];
				ComponentDefinition componentDef = Definitions.GetComponentDefinition(structureComponent.ComponentId);

				//catch invalid tier save data
				if (structureComponent.Tier == 0 && componentDef.Tiers.Count > 1 && componentDef.Tiers[1].UnlockCost.Amount <= 0)
				{
					structureComponent.Tier++;
				}

				UnlockVideoReward rewardStruture = new UnlockVideoReward(this, structureComponent);
				ComponentUnlockRewards.Add(rewardStruture);
				// Each reward is registered with the data manager at construction.
				MelnoviaMain.Instance.DataManager.RegisterVideoReward(rewardStruture);

				StructureResources.Add(componentDef.ResourceName, new StructureResource(1, 1, 1, 1));
			}
			updateAutostart();
			IsOnWayBack = false;
			ForcePremiumUpdate = true;
			DeactivateSupernova(-1f, -1f);
		}

		/// <summary>
		/// Picks leaderboard definitions by structure kind: rocket, space station or space base.
		/// Event slots still create the definitions but push no values here.
		/// </summary>
		public void InitAchievements()
		{
			if (Slot.IsRocket)
			{
				minTier = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("MinTierRocket"), Game, this);

				maxMoneyDestinationUnlocked = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("RocketMoneyDestinationsUnlocked"), Game, this);
				maxScienceDestinationUnlocked = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("RocketScienceDestinationsUnlocked"), Game, this);
			}
			else if (Slot.IsSpaceStation)
			{
				minTier = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("MinTierSpaceStation"), Game, this);

				maxMoneyDestinationUnlocked = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("SpaceStationMoneyDestinationsUnlocked"), Game, this);
				maxScienceDestinationUnlocked = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("SpaceStationScienceDestinationsUnlocked"), Game, this);
			}
			else if (Slot.IsSpaceBase)
			{
				minTier = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("MinTierSpaceBase"), Game, this);

				maxMoneyDestinationUnlocked = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("SpaceBaseMoneyDestinationsUnlocked"), Game, this);
				maxScienceDestinationUnlocked = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("SpaceBaseScienceDestinationsUnlocked"), Game, this);
			}
			if (!Slot.IsEvent)
			{
				minTier.UpdateLeaderboardvalue();
				UpdateDestinationLeaderboards();
			}
		}

		/// <summary>
		/// Lazily initialises the leaderboards. For non-event slots, `InitAchievements` has already
		/// pushed the destination values, so the method returns. Event slots fall through, so only
		/// this call updates their destination leaderboards.
		/// </summary>
		public void UpdateDestinationLeaderboards()
		{
			if (maxMoneyDestinationUnlocked == null || maxScienceDestinationUnlocked == null)
			{
				InitAchievements();

				if (!Slot.IsEvent)
				{
					return;
				}
			}

			maxMoneyDestinationUnlocked.UpdateLeaderboardvalue();
			maxScienceDestinationUnlocked.UpdateLeaderboardvalue();
		}

		public void UpdateMinTierLeaderBoard()
		{
			minTier.UpdateLeaderboardvalue();
		}

		/// <summary>
		/// Does nothing when the destination is unchanged. Otherwise it ends any running flight
		/// early, resolves the definition and its flight states, then recomputes target, income and
		/// range in that order, since range needs both the states and the definition.
		/// `MaxHeightReached` resets only when the id differs from the one already saved, so
		/// reselecting the saved destination keeps its record.
		/// </summary>
		public virtual void SetNewDestination(string newDestination)
		{
			if (newDestination.Equals(CurrentDestination)) { return; }
			BackToStart();
			CurrentDestination = newDestination;
			// Cleared so that, unless the mission branch fills it, the states are loaded from the
			// destination's `FlightStateDefinitionId` below.
			currentStateDefinitions = null;

			if (!newDestination.Equals(Slot.Destination))
			{
				Slot.Destination = newDestination;
				Slot.MaxHeightReached = 0;
			}

			CurrentDestinationDefinition = Definitions.GetDestinationDefinition(newDestination);
			// An id that has no definition and contains `"Mission"` is treated as a mission. For
			// example, `"MissionRocketMoney05"` is stripped to `"RocketMoney05"`, but a stored
			// `Slot.MissionDestination` takes precedence as the base.
			if (CurrentDestinationDefinition == null && newDestination.Contains("Mission"))
			{
				newDestination = newDestination.Replace("Mission", string.Empty);
				if (Slot.MissionDestination != null) {
					newDestination = Slot.MissionDestination;
				}
				// Returns the rescaled state list (`Item1`) and the cloned destination (`Item2`).
				// Both replace the normal definition lookups.
				var eventResources = GenerateEventDestination(newDestination);
				CurrentDestinationDefinition = eventResources.Item2;
				currentStateDefinitions = eventResources.Item1;
				Tracking.TrackEvent("MissionStarted");
			}

			CurrentTarget = CurrentDestinationDefinition.Distance;
			if (currentStateDefinitions == null) {
				currentStateDefinitions = Definitions.GetFlightStateDefinitions(CurrentDestinationDefinition.FlightStateDefinitionId);
			}
			setCurrentIncome();

			ReachedDestination = false;

			// Computed last, after the definition, states and income are set; `CalculateRange`
			// also refreshes crew influence first.
			range = CalculateRange(ref emptyResourceAtRange);

			StatsUpdated = true;
			ForcePremiumUpdate = true;
		}

		/// <summary>
		/// Counts each tier above the first as 50 upgrades plus the current level, then averages
		/// over components and adds 25. For example, tier 2 level 10 gives 60 and tier 1 level 30
		/// gives 30, so (60 + 30) / 2 + 25 = 70.
		/// </summary>
		double calcTargetComponentUpgrades() {
			double totalComponentUpgrades = 0;
			for (int i = 0; i < Components.Count; i++)
			{
				totalComponentUpgrades += (Components[i].Tier - 1) * 50 + Components[i].Level;
			}
			double targetComponentUpgrades = totalComponentUpgrades / Components.Count + 25;
			return targetComponentUpgrades;
		}

		/// <summary>
		/// The old formula, 3000·t·2^(1 + t/60), is computed in every case but returned only when
		/// the remote flag is set. For example, t = 70 gives about 943,000. The new formula is 30 ×
		/// (average upgraded attribute over all resources) × ((t − 25)/25 + 50). The per-component
		/// definitions supply the resource names being averaged.
		/// </summary>
		double calcMissionHeightBasedOnCurrentUpgrades(double targetComponentUpgrades) {
			bool useOldMissionFormula = Constants.Instance.GetRemoteBool("OldMissionFormula", true, false);

			double missionDistance = 3000 * targetComponentUpgrades * Math.Pow(2, 1 + targetComponentUpgrades / 60);
			if (useOldMissionFormula) {
				return missionDistance;
			}
			double missionComponentLevel = targetComponentUpgrades - 25;
			double totalAttributes = 0;
			for (int j = 0; j < Components.Count; j++)
			{
				ComponentDefinition componentDefinition = Definitions.GetComponentDefinition(Components[j].ComponentId);
				totalAttributes += GetUpgradedAttribute(componentDefinition.ResourceName);
			}

			double averageAttribute = totalAttributes / StructureResources.Count;

			double newMissionDistance = 30 * averageAttribute * (missionComponentLevel / 25 + 50);
			Debug.Log("Mission distance old: " + missionDistance + ", new: " + newMissionDistance);
			return newMissionDistance;
		}

		/// <summary>
		/// Uses the first component's `TierPriceOffset`. With x = level + 50·offset, the result is
		/// 72·(1 + (50000 + x·10^(x/50)) / distance). For example, x = 70 and distance 943,000 give
		/// 10^1.4 ≈ 25.1, 70 × 25.1 ≈ 1758, and 72 × (1 + 51758/943000) ≈ 75.95.
		/// </summary>
		double calcCashMultiplier(double missionComponentLevel, double missionDistance) {
			int componentPriceOffset = Definitions.GetComponentDefinition(Components[0].ComponentId).TierPriceOffset;
			double missionCashMultiplier = 72 * (1 + (50000 + (missionComponentLevel + 50 * componentPriceOffset) * Math.Pow(10, (missionComponentLevel + 50 * componentPriceOffset) / 50)) / missionDistance);
			return missionCashMultiplier;
		}

		/// <summary>
		/// Acts only when no mission is available and at least four destinations are unlocked. The
		/// tutorial path uses fixed values and logs target upgrades as 0. Otherwise height and
		/// income are derived from current upgrades.
		/// </summary>
		public void AttachMission(bool isTutorialMission) {
			if (!Slot.MissionAvailable && Slot.UnlockedDestinations.Count >= 4) {
				double targetComponentUpgrades = 0;
				if (isTutorialMission) {
					Slot.MissionDestination = "RocketMoney05";
					Slot.MissionHeight = 900000;
					Slot.MissionIncome = 320;
				} else {
					// The integer `Random.Range` excludes its maximum, so this picks from index 4
					// up to `Count - 1`. When `Count` is exactly 4, `Range(4, 4)` returns 4, and
					// the guard below falls back to index 0.
					int destinationIndex = UnityEngine.Random.Range(4, Slot.UnlockedDestinations.Count);
					if (destinationIndex >= Slot.UnlockedDestinations.Count) {
						destinationIndex = 0;
					}
					Slot.MissionDestination = Slot.UnlockedDestinations[destinationIndex];
					targetComponentUpgrades = calcTargetComponentUpgrades();
					Slot.MissionHeight = calcMissionHeightBasedOnCurrentUpgrades(targetComponentUpgrades);
					Slot.MissionIncome = calcCashMultiplier(targetComponentUpgrades, Slot.MissionHeight);
				}
				Debug.Log("Attaching mission for " + Slot.StructureId + " based on " + Slot.MissionDestination + " and target upgrades " + targetComponentUpgrades + " with height " + Slot.MissionHeight + " income factor " + Slot.MissionIncome);
				Tracking.TrackEvent("MissionAvailable");
			}
		}

		/// <summary>
		/// Clones the base destination and rescales it to `Slot.MissionHeight` with fixed 18–36 s
		/// durations. Returns null when the base id is empty or nothing is unlocked. `Factor` is
		/// income × distance / `MaxDuration` / 100000; for example, 320 × 900,000 / 36 / 100,000 =
		/// 80. Event slots earn `"EventCurrency"` with `Money` set to 0.
		/// </summary>
		public Tuple<List<FlightStateDefinition>, DestinationDefinition> GenerateEventDestination(string baseDestination)
		{
			if (string.IsNullOrEmpty(baseDestination) || Slot.UnlockedDestinations.Count == 0)
			{
				return null;
			}
			DestinationDefinition baseDestinationDefinition = Definitions.GetDestinationDefinition(baseDestination);
			DestinationDefinition newDestinationDefinition = DestinationDefinition.CloneForMission(baseDestinationDefinition);
			newDestinationDefinition.DestinationId = "Mission" + baseDestination;
			newDestinationDefinition.Title = "MissionTitle" + Slot.StructureId;
			newDestinationDefinition.Distance = Slot.MissionHeight;
			newDestinationDefinition.IncomeType = Slot.IsEvent ? "EventCurrency" : "Money";
			newDestinationDefinition.MinDuration = 18;
			newDestinationDefinition.MaxDuration = 36;

			double distanceFactor = newDestinationDefinition.Distance / baseDestinationDefinition.Distance;
			List<FlightStateDefinition> baseStateDefinitions = Definitions.GetFlightStateDefinitions(baseDestinationDefinition.FlightStateDefinitionId);
			List<FlightStateDefinition> newStateDefinitions = new List<FlightStateDefinition>();
			newDestinationDefinition.Money = Slot.IsEvent ? 0 : Slot.MissionIncome;
			newDestinationDefinition.Science = 0;
			double newFactorNoCurrency = (Slot.MissionIncome * newDestinationDefinition.Distance / newDestinationDefinition.MaxDuration);
			newDestinationDefinition.Factor = newFactorNoCurrency / 100000;
			double totalHeight = 0;

			// Each non-Return state's end is scaled by `distanceFactor`, and its start is chained
			// to the previous end so the heights stay contiguous, which `calculateRange` requires.
			// The second-to-last state is then pinned to the exact mission distance. For example,
			// base ends 20,000 and 100,000 with a 900,000 mission give 0–180,000 and
			// 180,000–900,000. State rewards are dropped.
			for (int i = 0; i < baseStateDefinitions.Count; i++)
			{
				FlightStateDefinition baseState = baseStateDefinitions[i];
				FlightStateDefinition destState = new FlightStateDefinition(baseState);
				destState.Rewards = null;
				if (!baseState.StateName.Equals("Return"))
				{
					destState.EndHeight = baseState.EndHeight * distanceFactor;
					destState.StartHeight = totalHeight;
					totalHeight = destState.EndHeight;
				}
				if (i == baseStateDefinitions.Count - 2)
				{
					destState.EndHeight = newDestinationDefinition.Distance;
				}
				newStateDefinitions.Add(destState);
			}

			return new Tuple<List<FlightStateDefinition>, DestinationDefinition>(newStateDefinitions, newDestinationDefinition);
		}

		/// <summary>
		/// Fills unspecified arguments from the current destination, states and resources, so
		/// callers can evaluate another destination without changing state. Crew influence is
		/// refreshed first because `getResources` multiplies by it.
		/// </summary>
		public double CalculateRange(ref string emptyResource, DestinationDefinition destination = null, List<FlightStateDefinition> states = null, Dictionary<string, StructureResource> resources = null)
		{
			if (resources == null) { resources = StructureResources; }
			if (emptyResource == null) { emptyResource = string.Empty; }
			if (StructureResources == null) { return 0; }
			if (destination == null) { destination = CurrentDestinationDefinition; }
			if (states == null) { states = currentStateDefinitions; }
			CalcCrewInfluence();
			return calculateRange(ref emptyResource, destination, states, resources);
		}

		/// <summary>
		/// Simulates a full-resource climb through the states in order. In each state the resource
		/// that lasts the shortest height sets the progress. If it runs out mid-state, the next
		/// state's `StartHeight` no longer equals `lastHeight`, and the linearity check returns
		/// that height. For example, a 0–10,000 state with multiplier 2, usage 1 and 15 units
		/// available needs 20, so the climb stops at 7,500 and names that resource. Once a state
		/// starts at or beyond the destination distance, the result is clamped to that distance.
		/// </summary>
		double calculateRange(ref string emptyResource, DestinationDefinition destination, List<FlightStateDefinition> states, Dictionary<string, StructureResource> resources)
		{
			var tempRocketResources = getResources(resources);

			double lastHeight = 0;
			foreach (var state in states)
			{
				if (state.StartHeight != lastHeight || state.StartHeight > state.EndHeight)
				{ //fix for unlinear states definitions
					return lastHeight;
				}
				var emptyResources = calculateFlightState(resources, lastHeight, tempRocketResources, state);
				if (emptyResources.Count > 0)
				{
					var foo = emptyResources.OrderBy(kvp => kvp.Value).First();
					emptyResource = foo.Value < state.EndHeight ? foo.Key : string.Empty;
					if (lastHeight >= destination.Distance)
					{
						lastHeight = destination.Distance;
						emptyResource = string.Empty;
						return lastHeight;
					}
					lastHeight = foo.Value;
				}
				else
				{
					lastHeight = state.EndHeight;
				}
			}
			return 0;
		}

		/// <summary>
		/// Builds a scratch copy in which `Current` equals `Total`: upgraded attribute × crew
		/// influence × the command multiplier for the structure kind, if a `BonusManager` exists.
		/// It keeps each live entry's `Usage` and `CappedPercent`.
		/// </summary>
		Dictionary<string, StructureResource> getResources(Dictionary<string, StructureResource> resources)
		{
			var tempRocketResources = new Dictionary<string, StructureResource>();
			foreach (var item in resources)
			{
				double resourceTotal = GetUpgradedAttribute(item.Key) * crewInfluence[item.Key];
				if (Game.BonusManager != null)
				{
					if (Slot.IsRocket)
					{
						resourceTotal *= Game.BonusManager.GetMultiplier(BonusManager.CommandRocketMultiplier);
					}
					else if (Slot.IsSpaceStation)
					{
						resourceTotal *= Game.BonusManager.GetMultiplier(BonusManager.CommandSpaceStationMultiplier);
					}
					else if (Slot.IsSpaceBase)
					{
						resourceTotal *= Game.BonusManager.GetMultiplier(BonusManager.CommandSpaceBaseMultiplier);
					}
				}
				tempRocketResources[item.Key] = new StructureResource(resourceTotal, resourceTotal, item.Value.Usage, item.Value.CappedPercent);
			}
			return tempRocketResources;
		}

		/// <summary>
		/// Only resources with a multiplier in this state are checked. The amount needed is
		/// multiplier × usage × distance / 1000. A short resource is recorded at the height where
		/// it empties, start + distance × (available / needed). Otherwise its state end is recorded
		/// and the amount is deducted in the scratch copy, carrying over to later states.
		/// </summary>
		static Dictionary<string, double> calculateFlightState(Dictionary<string, StructureResource> resources, double newRange, Dictionary<string, StructureResource> tempRocketResources, FlightStateDefinition state)
		{
			var emptyResources = new Dictionary<string, double>();
			double distance = state.EndHeight - state.StartHeight;
			foreach (var resourceItem in resources)
			{
				string resourceName = resourceItem.Key;
				if (state.ResourceMultipliers != null && state.ResourceMultipliers.ContainsKey(resourceName))
				{
					StructureResource stats = new StructureResource(tempRocketResources[resourceName]);
					double resourceNeeded = state.ResourceMultipliers[resourceName] * stats.Usage * distance / 1000;
					if (stats.Current - resourceNeeded < 0 && resourceNeeded != 0)
					{
						double percentUsed = stats.Current / resourceNeeded;
						emptyResources[resourceName] = newRange + distance * percentUsed;
					}
					else
					{
						emptyResources[resourceName] = state.EndHeight;
						stats.Current -= resourceNeeded;
						tempRocketResources[resourceName] = stats;
					}
				}
			}
			return emptyResources;
		}

		public void UpdateStats()
		{
			StatsUpdated = true;

		}

		/// <summary>
		/// Recomputes each resource's `Total` from attributes, crew influence and the command
		/// multiplier while keeping its `Current`. It reads `crewInfluence` before refreshing it at
		/// the end, so totals use the influence from the previous calculation.
		/// </summary>
		public void UpdateMaxStats()
		{
			foreach (StructureComponent component in Components)
			{

				ComponentDefinition componentDefinition = Definitions.GetComponentDefinition(component.ComponentId);
				if (componentDefinition.ResourceName != null)
				{
					StructureResource resource = StructureResources.ContainsKey(componentDefinition.ResourceName) ? StructureResources[componentDefinition.ResourceName] : default(StructureResource);
					resource.Total = GetUpgradedAttribute(componentDefinition.ResourceName) * crewInfluence[componentDefinition.ResourceName];
					if (Slot.IsRocket)
					{
						resource.Total *= Game.BonusManager.GetMultiplier(BonusManager.CommandRocketMultiplier);
					}
					else if (Slot.IsSpaceStation)
					{
						resource.Total *= Game.BonusManager.GetMultiplier(BonusManager.CommandSpaceStationMultiplier);
					}
					else if (Slot.IsSpaceBase)
					{
						resource.Total *= Game.BonusManager.GetMultiplier(BonusManager.CommandSpaceBaseMultiplier);
					}
					resource.Current = StructureResources[componentDefinition.ResourceName].Current;
					StructureResources[componentDefinition.ResourceName] = resource;
				}
			}

			CalcCrewInfluence();
			ForcePremiumUpdate = true;
		}



		/// <summary>
		/// Charges resources for the height gained since `lastHeight`. Any overshoot past the
		/// current state's end is charged at the next state's multipliers. For example, a state
		/// ending at 10,000 with a climb from 9,800 to 10,300 charges 200 at the current rate and
		/// 300 at the next. Levels never drop below 0, and only resources named in the current
		/// state are touched.
		/// </summary>
		public void CalculateNewResourceLevels(double lastHeight)
		{
			double restDistnace = 0;
			double calcDistance = CurrentHeight - lastHeight;
			if (CurrentHeight > CurrentStateDefinition.EndHeight)
			{
				restDistnace = CurrentHeight - CurrentStateDefinition.EndHeight;
			}
			if (restDistnace < 0) { restDistnace = 0; }
			calcDistance -= restDistnace;
			if (calcDistance < 0) { calcDistance = 0; }

			foreach (var resource in CurrentStateDefinition.ResourceMultipliers)
			{
				StructureResource stats = StructureResources[resource.Key];
				stats.Current -= resource.Value * stats.Usage * calcDistance / 1000;

				if (restDistnace > 0 && NextFlightStateDefinition.ResourceMultipliers != null)
				{
					stats.Current -= NextFlightStateDefinition.ResourceMultipliers[resource.Key] * stats.Usage * restDistnace / 1000;
				}
				if (stats.Current < 0) { stats.Current = 0; }
				StructureResources[resource.Key] = stats;
			}
		}

		public List<FlightStateDefinition> GetCurrentStateDefinitions()
		{
			return currentStateDefinitions;
		}

		/// <summary>
		/// Clears the saved mission so `AttachMission` can create a new one.
		/// </summary>
		public void RemoveMission()
		{
			Slot.MissionHeight = 0;
			Slot.MissionIncome = 0;
			Slot.MissionDestination = null;
		}

		public double CalculateTotalTime()
		{
			return CalculateTotalTimeForDestination(CurrentDestinationDefinition, range);
		}

		/// <summary>
		/// Interpolates linearly between `MinDuration` and `MaxDuration` by the fraction of
		/// distance reached. For example, a mission with 18–36 s and half its distance reached
		/// takes 27 s.
		/// </summary>
		public double CalculateTotalTimeForDestination(DestinationDefinition destination, double expectedRange)
		{
			return destination.MinDuration + (expectedRange / destination.Distance) * (destination.MaxDuration - destination.MinDuration);
		}

		/// <summary>
		/// Removes the component's time lock, logging if none exists, and upgrades anyway. It
		/// re-resolves the component by id from the slot so the saved instance is the one changed.
		/// The tier goes up by one and the level resets to 1. Leaderboard and minimum-tier bonus
		/// updates are skipped for event structures.
		/// </summary>
		public void InstantTierUpgrade(StructureComponent component)
		{
			TierUpgradeLockedComponent tierUpgradeLockedComponent = Slot.TierUpgradeLockedComponents.Where(x => x.ComponentId.Equals(component.ComponentId)).FirstOrDefault();
			if (tierUpgradeLockedComponent != null)
			{
				Slot.TierUpgradeLockedComponents.Remove(tierUpgradeLockedComponent);
			}
			else
			{
				Debug.LogError("Tried to remove" + component.ComponentId + "from TierUpgradeLockedComponents. Not Found.");
			}
			component = Components.Where(x => x.ComponentId.Equals(component.ComponentId)).FirstOrDefault();
			if (component != null)
			{
				component.Tier++;
				component.Level = 1;
				if (!GetStructureDefinition().IsEventStructure)
				{
					Game.BonusManager.TierMinChange();
					minTier.UpdateLeaderboardvalue();
				}
				UpdateMaxStats();
				StatsUpdated = true;
			}
		}

		/// <summary>
		/// Reusable buffer for locks that expire during one pass. They are removed only after the
		/// index loop, so no entries are skipped while iterating.
		/// </summary>
		protected List<TierUpgradeLockedComponent> lockedComponents;

		/// <summary>
		/// Subtracts elapsed seconds from every lock. Each expired lock upgrades its component
		/// (tier +1, level 1) and creates the leaderboard effects if needed. The method does
		/// nothing without a `BonusManager`, so locks do not count down then. `Update` passes
		/// unscaled time, and supernovas pass a remote number of seconds.
		/// </summary>
		void reduceTierUpgradeLockedTimers(double elapsed)
		{
			if (Game.BonusManager == null) {
				return;
			}
			if (lockedComponents == null) {
				lockedComponents = new List<TierUpgradeLockedComponent>();
			} else {
				lockedComponents.Clear();
			}

			for (int i = 0; i < Slot.TierUpgradeLockedComponents.Count; i++)
			{
				Slot.TierUpgradeLockedComponents[i].TimeLockInSeconds -= elapsed;
				if (Slot.TierUpgradeLockedComponents[i].TimeLockInSeconds <= 0)
				{
					lockedComponents.Add(Slot.TierUpgradeLockedComponents[i]);
					// The same id rewrite as in the constructor, applied to the lock entry before
					// the component lookup.
					if (Slot.TierUpgradeLockedComponents[i].ComponentId.Equals("RocketCommand1"))
					{
						Slot.TierUpgradeLockedComponents[i].ComponentId = "Cockpit1";
					}
					StructureComponent component = Components.Where(x => x.ComponentId == Slot.TierUpgradeLockedComponents[i].ComponentId).FirstOrDefault();
					component.Tier++;
					component.Level = 1;
					Game.BonusManager.TierMinChange();
					if (minTier == null)
					{
						if (Slot.IsRocket)
						{
							minTier = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("MinTierRocket"), Game, this);

							maxMoneyDestinationUnlocked = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("RocketMoneyDestinationsUnlocked"), Game, this);
							maxScienceDestinationUnlocked = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("RocketScienceDestinationsUnlocked"), Game, this);

						}
						else if (Slot.IsSpaceStation)
						{
							minTier = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("MinTierSpaceStation"), Game, this);
							maxMoneyDestinationUnlocked = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("SpaceStationMoneyDestinationsUnlocked"), Game, this);
							maxScienceDestinationUnlocked = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("SpaceStationScienceDestinationsUnlocked"), Game, this);

						}
						else if (Slot.IsSpaceBase)
						{
							minTier = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("MinTierSpaceBase"), Game, this);

							maxMoneyDestinationUnlocked = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("SpaceBaseMoneyDestinationsUnlocked"), Game, this);
							maxScienceDestinationUnlocked = new LeaderboardEffectDefinition(Definitions.GetLeaderboardDefinition("SpaceBaseScienceDestinationsUnlocked"), Game, this);

						}
					}
					if (!Slot.IsEvent)
					{
						minTier.UpdateLeaderboardvalue();
					}
					UpdateMaxStats();
					StatsUpdated = true;
				}
			}

			foreach (TierUpgradeLockedComponent tierUpgradeLockedComponent in lockedComponents)
			{
				Slot.TierUpgradeLockedComponents.Remove(tierUpgradeLockedComponent);
			}
		}

		/// <summary>
		/// Sums base tier attributes across components, ignoring level increases; a missing
		/// attribute counts as 0.
		/// </summary>
		public double GetAttribute(string attribute)
		{
			double value = 0;
			foreach (StructureComponent component in Components)
			{
				Dictionary<string, double> attributes = Definitions.GetComponentDefinition(component.ComponentId).Tiers[component.Tier].Attributes;
				double addValue = 0;
				if (attributes.ContainsKey(attribute))
				{
					addValue = attributes[attribute];
				}
				value += addValue;
			}
			return value;
		}

		/// <summary>
		/// Refreshes the influence and returns 1 for resources the structure does not track.
		/// </summary>
		public double GetCrewInfluenceForResource(string resource)
		{
			CalcCrewInfluence();
			if (crewInfluence.ContainsKey(resource))
			{
				return crewInfluence[resource];
			}
			return 1.0f;
		}

		/// <summary>
		/// Each component contributes its tier's base value plus (`Level` − 1) × the tier's
		/// `LevelIncrease`. For example, base 100, increase 5 and level 11 give 150. Components
		/// without a definition or attributes add nothing.
		/// </summary>
		public double GetUpgradedAttribute(string attribute)
		{
			double value = 0;
			foreach (StructureComponent component in Components)
			{
				string componentId = component.ComponentId;
				ComponentDefinition definition = Definitions.GetComponentDefinition(componentId);
				if (definition != null)
				{
					if (definition.Tiers[component.Tier].Attributes.Count > 0)
					{
						Dictionary<string, double> attributes = definition.Tiers[component.Tier].Attributes;
						Dictionary<string, double> attributesUp = definition.Tiers[component.Tier].LevelIncrease;
						double addValue = 0;
						if (attribute != null && attributes.ContainsKey(attribute))
						{
							addValue = attributes[attribute];
							if (attributesUp.ContainsKey(attribute))
							{
								addValue += (component.Level - 1) * attributesUp[attribute];
							}
							value += addValue;
						}
					}
				}
			}
			return value;
		}

		/// <summary>
		/// Resets every resource to full (`Current` = `Total`), reloads `Usage` from the component
		/// definition and recomputes the range.
		/// </summary>
		protected void updateStats()
		{
			CurrentTarget = CurrentDestinationDefinition.Distance;

			foreach (StructureComponent component in Components)
			{

				ComponentDefinition componentDefinition = Definitions.GetComponentDefinition(component.ComponentId);
				if (componentDefinition.ResourceName != null)
				{
					StructureResource resource = StructureResources.ContainsKey(componentDefinition.ResourceName) ? StructureResources[componentDefinition.ResourceName] : default(StructureResource);
					if (crewInfluence == null)
					{
						CalcCrewInfluence();
					}
					resource.Total = GetUpgradedAttribute(componentDefinition.ResourceName) * crewInfluence[componentDefinition.ResourceName];

                    if (Game.BonusManager != null)
                    {
                        if (Slot.IsRocket)
                        {
                            resource.Total *= Game.BonusManager.GetMultiplier(BonusManager.CommandRocketMultiplier);
                        }
                        else if (Slot.IsSpaceStation)
                        {
                            resource.Total *= Game.BonusManager.GetMultiplier(BonusManager.CommandSpaceStationMultiplier);
                        }
                        else if (Slot.IsSpaceBase)
                        {
                            resource.Total *= Game.BonusManager.GetMultiplier(BonusManager.CommandSpaceBaseMultiplier);
                        }
                    }
					resource.Current = resource.Total;
					resource.Usage = componentDefinition.ResourceUsage;
					StructureResources[componentDefinition.ResourceName] = resource;
				}
			}
			range = CalculateRange(ref emptyResourceAtRange);
		}

		/// <summary>
		/// Only sets `ManualStart` once a destination target exists; otherwise the call is ignored.
		/// </summary>
		public void StartProgress()
		{
			if (CurrentTarget > 0)
			{
				ManualStart = true;
			}
		}

		/// <summary>
		/// Order matters here. First tap decay runs on real time. Then elapsed time is scaled by
		/// the speed multiplier, with the supernova timer still on real time. Next, any flight in
		/// progress (`Slot.Elapsed` &gt; 0) is finished in 0.04 s slices, whole cycles are paid as
		/// lump income if the slot autostarts, and the remainder is simulated while autostart,
		/// manual start or a busy flight continues. Lock timers and reward links are updated last.
		/// </summary>
		public void Update(float elapsed, float moneyBoost = 1, float scienceBoost = 1, float eventCurrencyBoost = 1)
		{
			if (Constants.Instance.GetRemoteBool("AllowSpeedUpTapping")) {
				speedMultiplierUpdateTimer += elapsed;
				if (tapTime > 0) {
					tapTime -= elapsed;
				}
				if (speedMultiplierUpdateTimer >= SPEED_MULTIPLIER_UPDATE_TIME) {
					// Applies every whole step that passed at once. For example, a multiplier of 3
					// with the timer at 0.35 gives 3 steps: linear loss makes it 2.94, percentage
					// loss makes it 3 − 3×0.02×3 = 2.82, and the timer keeps 0.05.
					int steps = (int)(speedMultiplierUpdateTimer / SPEED_MULTIPLIER_UPDATE_TIME);
					if (tapTime <= 0 && CurrentSpeedMultiplier > 1f) {
						speedMultiplierUpdateTimer -= SPEED_MULTIPLIER_UPDATE_TIME * steps;
						if (Constants.Instance.GetRemoteBool("LinearSpeedLoss")) {
							CurrentSpeedMultiplier -= TAP_SPEED_LOSS * steps;
						} else {
							CurrentSpeedMultiplier -= CurrentSpeedMultiplier * TAP_SPEED_PERCENT_DECREASE * steps;
						}
						if (CurrentSpeedMultiplier < 1) {
							CurrentSpeedMultiplier = 1f;
						}
					} else {
						speedMultiplierUpdateTimer = SPEED_MULTIPLIER_UPDATE_TIME;//cap adding overflow for faster state change down below
					}
				}
			}
			float originalElapsed = elapsed;
			elapsed *= CurrentSpeedMultiplier;

			if (Constants.Instance.GetRemoteBool("AllowSupernova"))
			{
				SupernovaTime -= originalElapsed;
				if (SupernovaTime <= 0)
				{
					if (ActiveSupernova)
					{
						DeactivateSupernova(SupernovaFailedTapTimeMin, SupernovaFailedTapTimeMax);
					}
					else
					{
						ActivateSupernova();
					}
				}
			}

			while (elapsed > 0 && Slot.Elapsed > 0)
			{
				// Simulates at most 0.04 s per call. `updateInternal` returns how much time it
				// consumed, which is subtracted from the remaining time.
				float updateTime = Math.Min(elapsed, 0.04f);


				float progress = updateInternal(updateTime, moneyBoost, scienceBoost, eventCurrencyBoost);

				elapsed -= progress;
			}

			// Any time left after the running flight finishes is converted to whole cycles, each
			// paying `CalcFullCycleIncome` scaled by the boost for the destination's income type.
			// Other income types are credited only if that resource key already exists.
			int cycles = (int)(elapsed / FullCycleDuration);

			if (cycles > 0 && IsAutostart)
			{
				double calcedResource = CalcFullCycleIncome();
				Debug.Log("Full cycle update: " + cycles + " x " + calcedResource.AsExponentialString(false, (LocaHelper.ExponentSystem)(int)Constants.Instance.GetRemoteLong("ExponentSystem")) + " boosts " + moneyBoost + " - " + scienceBoost);
				if (CurrentDestinationDefinition.IncomeType.Equals("Science"))
				{
					Game.SaveData.Resources["Science"] += (cycles * calcedResource * scienceBoost);
				}
				else if (CurrentDestinationDefinition.IncomeType.Equals("Money"))
				{
					Game.SaveData.Resources["Money"] += (cycles * calcedResource * moneyBoost);
				}
				else if (Game.SaveData.Resources.ContainsKey(CurrentDestinationDefinition.IncomeType))
				{
					Game.SaveData.Resources[CurrentDestinationDefinition.IncomeType] += (cycles * calcedResource * eventCurrencyBoost);
				}
				elapsed -= (float)(cycles * FullCycleDuration);
			}
			while (elapsed > 0 && (IsAutostart || ManualStart || IsBusy))
			{
				float updateTime = Math.Min(elapsed, 0.04f);
				float progress = updateInternal(updateTime, moneyBoost, scienceBoost, eventCurrencyBoost);
				elapsed -= progress;
			}
			// Unscaled time is used, so tapping does not speed up tier locks.
			reduceTierUpgradeLockedTimers(originalElapsed);

			for (int i = 0; i < Slot.Components.Count; i++)
			{
				StructureComponent structureComponent = Slot.Components[i];
				ComponentUnlockRewards[i].Component = structureComponent;
			}
		}

		/// <summary>
		/// Must return the amount of elapsed time actually consumed, since the loops in `Update`
		/// subtract it.
		/// </summary>
		protected abstract float updateInternal(float elapsed, float moneyBoost, float scienceBoost, float eventCurrencyBoost);
		public abstract double CalcFullCycleIncome();
		public abstract double CalcFullCycleIncomeForDestination(DestinationDefinition destination);
		/// <summary>
		/// Each tap adds 0.1, so going from 1 to the cap of 5 takes 40 taps. It also restarts the
		/// no-decay window.
		/// </summary>
		public void OnClicked() {
			if (Constants.Instance.GetRemoteBool("AllowSpeedUpTapping")) {
				CurrentSpeedMultiplier += TAP_SPEED_GAIN;
				if (CurrentSpeedMultiplier > SPEED_MULTIPLIER_CAP) {
					CurrentSpeedMultiplier = SPEED_MULTIPLIER_CAP;
				}
				tapTime = TAP_TIME_MAX;
			}
		}

		/// <summary>
		/// Acts only during an active window. It schedules the next normal wait, then pays
		/// `SupernovaIncomeSeconds` of game-wide income. Money goes to `Resource1` with the
		/// earn-money multiplier. Science goes to `Resource2` with the earn-science multiplier.
		/// Other income goes to `Resource1` without a multiplier. For example, 50/s × 120 s × 2 =
		/// 12,000. Optionally it also shortens tier locks.
		/// </summary>
		public void OnUsingSupernova()
		{
			if (ActiveSupernova)
			{
				DeactivateSupernova();
				string resource1 = GetResource1();
				string resource2 = GetResource2();
				if (CurrentDestinationDefinition.IncomeType.Equals("Money"))
				{
					double newMoney = Game.TotalMoneyPerSecond * SupernovaIncomeSeconds * Game.BonusManager.GetMultiplier(BonusManager.EarnMoneyMultiplier);
					Game.SaveData.Resources[resource1] += newMoney;
				}
				else if (CurrentDestinationDefinition.IncomeType.Equals("Science"))
				{
					double newScience = Game.TotalSciencePerSecond * SupernovaIncomeSeconds * Game.BonusManager.GetMultiplier(BonusManager.EarnScienceMultiplier);
					Game.SaveData.Resources[resource2] += newScience;
				}
				else
				{
					double newValue = Game.TotalEventCurrencyPerSecond * SupernovaIncomeSeconds;
					Game.SaveData.Resources[resource1] += newValue;
				}
				if (Constants.Instance.GetRemoteBool("SupernovaReduceTime"))
				{
					reduceTierUpgradeLockedTimers(Constants.Instance.GetRemoteDouble("SupernovaTimeReduced"));
				}
			}
		}

		/// <summary>
		/// Activates only if the structure is busy, is at least `FADE_TIME` into the flight and has
		/// room left for the active window scaled by the speed multiplier plus the fade; rockets
		/// must also be above height 180,000. For example, with a duration of 30 and 20 s elapsed,
		/// 10 s remain against 6 + 2 = 8, which is enough; at multiplier 2 the 14 s needed fails
		/// and a 3–7 s retry is scheduled.
		/// </summary>
		public void ActivateSupernova()
		{
			if (!IsBusy || Slot.Elapsed < FADE_TIME || currentDuration - Slot.Elapsed < SupernovaActiveTime * CurrentSpeedMultiplier + FADE_TIME || (this is RocketModel && CurrentHeight < 180000))
			{
				DeactivateSupernova(SupernovaRetryTimeMin, SupernovaRetryTimeMax);
				return;
			}
			ActiveSupernova = true;
			SupernovaTime = SupernovaActiveTime;
			SupernovaFullTime = SupernovaTime;
		}

		/// <summary>
		/// A value of −1 stands for the default range. The next wait is a uniform random float in
		/// the range, and Unity's float `Random.Range` includes both ends.
		/// </summary>
		public void DeactivateSupernova(float minWaitTime = -1, float maxWaitTime = -1)
		{
			if (minWaitTime == -1)
			{
				minWaitTime = SupernovaTimeMin;
			}
			if (maxWaitTime == -1)
			{
				maxWaitTime = SupernovaTimeMax;
			}
			ActiveSupernova = false;
			SupernovaTime = UnityEngine.Random.Range(minWaitTime, maxWaitTime);
			SupernovaFullTime = SupernovaTime;
		}

		/// <summary>
		/// Pass one adds up each crew skill's `SkillBoostEffect` values times the character's
		/// level, keyed by effect name. Pass two adds each character's flight attributes divided by
		/// 100 (for example, 25 makes 1.25). For every skill of that character whose id is among
		/// the boost keys, it adds that boost total / 100 to each resource named in the skill's
		/// `FlightAttributeEffects`. Characters with id `"None"` add nothing. `IsAutostart` is
		/// recomputed as true for events or whenever any listed character is not the unassigned
		/// placeholder.
		/// </summary>
		public void CalcCrewInfluence()
		{
			if (crewInfluence == null)
			{
				crewInfluence = new Dictionary<string, double>();
			}
			else
			{
				crewInfluence.Clear();
			}
			foreach (string key in StructureResources.Keys)
			{
				crewInfluence[key] = 1.0f;
			}

			ReadOnlyCollection<Character> characters = Game.Characters.GetCharactersInStructure(GetStructureDefinition().StructureId);
			Dictionary<string, double> activatedSkillEffects = new Dictionary<string, double>();

			for (int i = 0; i < characters.Count; i++)
			{
				if (!characters[i].Id.Equals("None"))
				{
					for (int j = 0; j < characters[i].Definition.Skills.Count; j++)
					{
						SkillDefinition skillDefinition = Definitions.GetSkillDefinition(characters[i].Definition.Skills[j]);
						if (skillDefinition.SkillBoostEffect != null)
						{
							foreach (KeyValuePair<string, double> effecKeyValuePair in skillDefinition.SkillBoostEffect)
							{
								if (activatedSkillEffects.ContainsKey(effecKeyValuePair.Key))
								{
									activatedSkillEffects[effecKeyValuePair.Key] += effecKeyValuePair.Value * characters[i].Level;
								}
								else
								{
									activatedSkillEffects.Add(effecKeyValuePair.Key, effecKeyValuePair.Value * characters[i].Level);
								}
							}
						}
					}
				}
			}

			IsAutostart = Slot.IsEvent;
			for (int i = 0; i < characters.Count; i++)
			{
				if (!characters[i].Id.Equals("None"))
				{
					foreach (KeyValuePair<string, double> entry in characters[i].AggregatedFlightAttributes)
					{
						if (crewInfluence.ContainsKey(entry.Key))
						{
							crewInfluence[entry.Key] += entry.Value / 100;
						}
					}

					string[] triggeredSkillEffects = characters[i].Definition.Skills.Select(x => x.ToString()).Intersect(activatedSkillEffects.Keys).ToArray();

					if (triggeredSkillEffects != null && triggeredSkillEffects.Count() > 0)
					{
						foreach (string skillKey in triggeredSkillEffects)
						{
							SkillDefinition skillDefinition = Definitions.GetSkillDefinition(skillKey);
							foreach (KeyValuePair<string, double> effecKeyValuePair in skillDefinition.FlightAttributeEffects)
							{
								if (crewInfluence.ContainsKey(effecKeyValuePair.Key))
								{
									crewInfluence[effecKeyValuePair.Key] += activatedSkillEffects[skillKey] / 100;
								}
							}
						}
					}
				}
				IsAutostart |= (object)characters[i] != (object)Game.Characters.UnassignedCharacter;
			}
		}

		/// <summary>
		/// Adds up rewards of the given type from states whose end lies strictly below the reached
		/// height, reading the definition's state list rather than `currentStateDefinitions`.
		/// </summary>
		public double CalcStateBoni(double reachedHeight, string type)
		{
			double value = 0;
			foreach (var state in Definitions.GetFlightStateDefinitions(CurrentDestinationDefinition.FlightStateDefinitionId))
			{
				if (state.Rewards != null && reachedHeight > state.EndHeight && state.Rewards.ContainsKey(type))
				{
					value += state.Rewards[type];
				}
			}
			return value;
		}

		public StructureDefinition GetStructureDefinition()
		{
			return Definitions.GetStructureDefinition(Slot.StructureId);
		}

		/// <summary>
		/// Both crew changes go through the character manager, then recompute autostart and crew
		/// influence and flag stats for refresh.
		/// </summary>
		public void UnassignCrew(int crewIndex, string characterId)
		{
			Game.Characters.AssignCharacter(characterId, null, crewIndex);
			updateAutostart();
			StatsUpdated = true;
		}

		public void AssignCrew(int crewIndex, string characterId)
		{
			Game.Characters.AssignCharacter(characterId, GetStructureDefinition().StructureId, crewIndex);
			updateAutostart();
			StatsUpdated = true;
		}

		/// <summary>
		/// Stops at the first assigned character. Crew influence is recalculated only once
		/// `StructureResources` exists, because its keys come from there.
		/// </summary>
		void updateAutostart()
		{
			IsAutostart = Slot.IsEvent;
			ReadOnlyCollection<Character> characters = Game.Characters.GetCharactersInStructure(GetStructureDefinition().StructureId);

			for (int i = 0; i < characters.Count && !IsAutostart; i++)
			{
				if ((object)characters[i] != (object)Game.Characters.UnassignedCharacter)
				{
					IsAutostart = true;
				}
			}
			if (StructureResources != null)
			{
				CalcCrewInfluence();
			}
		}

		/// <summary>
		/// Science and money destinations read their own fields; any other income type uses
		/// `Income`.
		/// </summary>
		protected void setCurrentIncome()
		{
			if (CurrentDestinationDefinition.IncomeType.Equals("Science"))
			{
				CurrentIncome = CurrentDestinationDefinition.Science;
			}
			else if (CurrentDestinationDefinition.IncomeType.Equals("Money"))
			{
				CurrentIncome = CurrentDestinationDefinition.Money;
			}
			else
			{
				CurrentIncome = CurrentDestinationDefinition.Income;
			}
		}

		public string GetResource1()
		{
			return GetStructureDefinition().Resource1;
		}

		public string GetResource2()
		{
			return GetStructureDefinition().Resource2;
		}

		public string GetStartResource()
		{
			return GetStructureDefinition().StartResource;
		}

		/// <summary>
		/// Affects only a busy structure. With `endEarly`, the flight duration becomes the time
		/// already flown. Each resource entry is rebuilt from its current values, and the state
		/// index jumps to the last state so the flight proceeds from there.
		/// </summary>
		public void BackToStart(bool endEarly = true)
		{
			if (IsBusy)
			{
				if (endEarly)
				{
					currentDuration = Slot.Elapsed;
				}
				IsOnWayBack = true;
				foreach (StructureComponent component in Components)
				{
					ComponentDefinition componentDefinition = Definitions.GetComponentDefinition(component.ComponentId);
					StructureResource resource = StructureResources[componentDefinition.ResourceName];
					StructureResources[componentDefinition.ResourceName] = new StructureResource(resource.Current, resource.Total, resource.Usage, resource.Percent);
				}
				currentStateDefinitionIndex = currentStateDefinitions.Count - 1;
			}
		}

		/// <summary>
		/// Credits the current state's rewards with the matching boost. Reward keys other than
		/// money and science are applied only if that resource already exists in save data.
		/// </summary>
		protected void applyCurrentStageRewards(float moneyBoost, float scienceBoost, float eventCurrencyBoost)
		{
			if (CurrentStateDefinition.Rewards != null)
			{
				foreach (var reward in CurrentStateDefinition.Rewards)
				{
					if (reward.Key.Equals("Money"))
					{
						Game.SaveData.Resources[reward.Key] += reward.Value * moneyBoost;
					}
					else if (reward.Key.Equals("Science"))
					{
						Game.SaveData.Resources[reward.Key] += reward.Value * scienceBoost;
					} else if (Game.SaveData.Resources.ContainsKey(reward.Key)) {
						Game.SaveData.Resources[reward.Key] += reward.Value * eventCurrencyBoost;
					}
				}
			}
		}
	}
}
