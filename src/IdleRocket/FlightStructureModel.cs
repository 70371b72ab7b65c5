using System;

namespace IdleRocket
{
	/// <summary>
	/// The flight shared by rockets, space stations and space bases. A flight starts when the structure
	/// is idle and autostarts (crew assigned) or was started by hand (StartProgress). The first half of
	/// the flight climbs through the flight states to the range (fuel use per state, state rewards on
	/// passing a state's end), where the income is paid; the second half returns in the last ("Return")
	/// state, and a fade of FADE_TIME ends the cycle.
	/// </summary>
	public abstract class FlightStructureModel : StructureModel
	{
		public FlightStructureModel(IdleRocketGame game, int slotIdx) : base(game, slotIdx)
		{
			SetNewDestination(Slot.Destination);
			refreshStats();
			ReachedDestination = Slot.MaxHeightReached >= CurrentTarget;
			// A flight saved while under way goes on where it was.
			IsBusy = Slot.Elapsed > 0;
			if (Slot.Elapsed >= currentDuration / 2)
			{
				BackToStart(false);
			}
		}

		void refreshStats()
		{
			updateStats();
			currentDuration = CalculateTotalTime();
			StatsUpdated = false;
			ForcePremiumUpdate = true;
		}

		protected override float updateInternal(float elapsed, float moneyBoost, float scienceBoost, float eventCurrencyBoost)
		{
			JustStarted = false;
			if (!IsBusy)
			{
				if (StatsUpdated)
				{
					refreshStats();
				}
				if (!IsAutostart && !ManualStart)
				{
					return elapsed;
				}
				refreshStats();
				currentStateDefinitionIndex = 0;
				CurrentHeight = 0;
				IsOnWayBack = false;
				IsBusy = true;
				JustStarted = true;
			}

			Slot.Elapsed += elapsed;
			double halfDuration = currentDuration / 2;
			if (!IsOnWayBack)
			{
				lastHeight = CurrentHeight;
				CurrentHeight = range * Math.Min(1, Slot.Elapsed / halfDuration);
				CalculateNewResourceLevels(lastHeight);
				// Passing a state's end pays its rewards; the last state is the way back.
				while (currentStateDefinitionIndex < currentStateDefinitions.Count - 2 && CurrentHeight > CurrentStateDefinition.EndHeight)
				{
					applyCurrentStageRewards(moneyBoost, scienceBoost, eventCurrencyBoost);
					currentStateDefinitionIndex++;
				}
				Slot.MaxHeightReached = Math.Max(Slot.MaxHeightReached, CurrentHeight);
				if (!ReachedDestination && Slot.MaxHeightReached >= CurrentTarget)
				{
					ReachedDestination = true;
					raiseMaxDestination();
				}
				if (Slot.Elapsed >= halfDuration)
				{
					string incomeType = CurrentDestinationDefinition.IncomeType;
					float boost = incomeType.Equals("Money") ? moneyBoost : incomeType.Equals("Science") ? scienceBoost : eventCurrencyBoost;
					if (Game.SaveData.Resources.ContainsKey(incomeType))
					{
						Game.SaveData.Resources[incomeType] += CurrentIncome * CurrentHeight / CurrentTarget * boost;
					}
					BackToStart(false);
				}
			}
			else
			{
				CurrentHeight = range * Math.Max(0, currentDuration - Slot.Elapsed) / halfDuration;
			}

			if (Slot.Elapsed >= FullCycleDuration)
			{
				// Landed: one hand start is used up.
				Slot.Elapsed = 0;
				CurrentHeight = 0;
				IsBusy = false;
				IsOnWayBack = false;
				ManualStart = false;
				currentStateDefinitionIndex = 0;
				refreshStats();
			}
			return elapsed;
		}

		/// <summary>
		/// Keeps the best money (rocket, space base) or science (space station) destination reached, which
		/// prestige restarts from.
		/// </summary>
		void raiseMaxDestination()
		{
			DestinationDefinition destination = CurrentDestinationDefinition;
			if (destination.IsMission)
			{
				return;
			}
			IdleRocketSave save = Game.SaveData;
			if (Slot.IsRocket && destination.IncomeType.Equals("Money") && destination.Tier > Definitions.GetDestinationDefinition(save.MaxRocketMoneyDestination).Tier)
			{
				save.MaxRocketMoneyDestination = destination.DestinationId;
			}
			else if (Slot.IsSpaceStation && destination.IncomeType.Equals("Science") && destination.Tier > Definitions.GetDestinationDefinition(save.MaxSpaceStationScienceDestination).Tier)
			{
				save.MaxSpaceStationScienceDestination = destination.DestinationId;
			}
			else if (Slot.IsSpaceBase && destination.IncomeType.Equals("Money") && destination.Tier > Definitions.GetDestinationDefinition(save.MaxSpaceBaseMoneyDestination).Tier)
			{
				save.MaxSpaceBaseMoneyDestination = destination.DestinationId;
			}
		}

		public override double CalcFullCycleIncome()
		{
			return CalcFullCycleIncomeForDestination(CurrentDestinationDefinition);
		}

		/// <summary>
		/// Income of one flight without boosts: the destination's income in the share of its distance the
		/// range reaches, plus (for the current destination) the rewards of the states passed.
		/// </summary>
		public override double CalcFullCycleIncomeForDestination(DestinationDefinition destination)
		{
			bool current = destination == CurrentDestinationDefinition;
			string emptyResource = null;
			double reachedRange = CalculateRange(ref emptyResource, destination, current ? currentStateDefinitions : Definitions.GetFlightStateDefinitions(destination.FlightStateDefinitionId));
			double income = destination.IncomeType.Equals("Money") ? destination.Money : destination.IncomeType.Equals("Science") ? destination.Science : destination.Income;
			income *= reachedRange / destination.Distance;
			if (current)
			{
				income += CalcStateBoni(reachedRange, destination.IncomeType);
			}
			return income;
		}
	}
}
