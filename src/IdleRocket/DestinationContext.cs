/*
 * Represents one destination or mission card in the destination list, exposing its title, icons,
 * income rate and reward to data binding. The constructor works out the reward from the
 * transaction behind the destination, or behind the current mission. For a regular destination
 * whose reward was already used, the constructor also adds its follow-up destinations to the
 * slot's unlocked list. Update enables collecting only while the card is selected, the structure
 * has reached its destination and the player holds the reward item. OnClickSelect and
 * OnClickReward pass changes to the owning DestinationSelectionContext, which rebuilds the whole
 * card list in response.
 */
using System.Linq;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket
{
    public class DestinationContext : Melnovia.UpdatedContext
    {
        private readonly Property<string> typeProperty = new Property<string>();
        private readonly Property<string> typeIconProperty = new Property<string>();
        private readonly Property<string> destinationIdProperty = new Property<string>();
        private readonly Property<string> destinationTitleProperty = new Property<string>();
        private readonly Property<string> iconProperty = new Property<string>();

        private readonly DoubleProperty factorProperty = new DoubleProperty();
        private readonly BoolProperty isSelectedProperty = new BoolProperty();

        private readonly BoolProperty canCollectProperty = new BoolProperty();
        private readonly Property<string> unlockStringProperty = new Property<string>(string.Empty);
        private readonly Property<string> rewardIconProperty = new Property<string>(string.Empty);
        private readonly DoubleProperty rewardAmountProperty = new DoubleProperty();
        private readonly DoubleProperty resourcePerSecondProperty = new DoubleProperty();
        private readonly DoubleProperty resourcePerCylcleProperty = new DoubleProperty();
        private readonly BoolProperty isMissionProperty = new BoolProperty();
        private readonly Property<string> missionTimeLeftProperty = new Property<string>();

        private DestinationSelectionContext parentContext;
        private string missionTransactionName;
        private DestinationDefinition destination;

        public DestinationContext(DestinationDefinition destination, DestinationSelectionContext parentContext,
            double resourcePerSecond, bool isSelected)
        {
            this.destination = destination;
            Type = destination.IncomeType;
            TypeIcon = Definitions.GetResourceDefinition(Type).Icon;
            DestinationId = destination.DestinationId;
            DestinationTitle = destination.Title;
            Factor = destination.Factor;
            Icon = destination.TargetGraphic;

            // Any destination whose ID contains "Mission" uses the mission graphic instead of its
            // own target graphic.
            if (DestinationId.Contains("Mission"))
            {
                Icon = "UI-DestinationMission";
            }

            this.parentContext = parentContext;
            IsSelected = isSelected;
            ResourcePerSecond = resourcePerSecond;
            IsMission = destination.IsMission;
            // Missions take their reward from the current mission transaction, not from a
            // transaction named after the destination ID.
            if (IsMission)
            {
                missionTransactionName = currentMissionTransaction;
            }

            var transaction =
                Melnovia.MelnoviaMain.Instance.DataManager.GetTransactionDefinition(IsMission
                    ? missionTransactionName
                    : destination.DestinationId);
            // rs holds the transaction's Results list first and its single Result last. So rs[0]
            // is the first entry of Results when there is one, and otherwise Result.
            var rs = transaction.Results?.ToList() ?? (new System.Collections.Generic.List<Melnovia.TransactionDefinition.TransactionResult>());
            if (transaction != null)
                rs.Add(transaction.Result);
            // The first result's type picks the reward. Conversion effects scale by the game's
            // current maximum rate: an Amount of 30 with MaxMoneyPerSecond of 5 shows 150 money.
            // XP types show Amount as it is, and every other type counts as one unit.
            if (rs[0].Type.Equals("MoneyConversionEffect"))
            {
                ResourcePerCylcle = parentContext.Structure.Game.MaxMoneyPerSecond;
                RewardIcon = "UI-ResourceMoney";
                RewardAmount = rs[0].Amount * ResourcePerCylcle;
            }
            else if (rs[0].Type.Equals("ScienceConversionEffect"))
            {
                ResourcePerCylcle = parentContext.Structure.Game.MaxSciencePerSecond;
                RewardIcon = "UI-ResourceScience";
                RewardAmount = rs[0].Amount * ResourcePerCylcle;
            }
            else if (rs[0].Type.Equals("XP") || rs[0].Type.Equals("DestinationXP"))
            {
                RewardIcon = "UI-ResourceExperience";
                RewardAmount = rs[0].Amount;
            }
            else if (rs[0].Type.Contains("Human"))
            {
                // Any type containing "Human" rewards one character, and OnClickReward later
                // refills characters because of this icon.
                RewardIcon = "UI-Human";
                RewardAmount = 1;
            }
            else
            {
                // Any other type shows the icon of the resource granted by the current mission
                // transaction.
                RewardIcon = getIconForMission(currentMissionTransaction);
                RewardAmount = 1;
            }

            // A normal destination whose reward is already used unlocks its next destinations
            // during construction.
            if (!destination.IsMission && parentContext.Structure.Game.UsedReward(destination.DestinationId))
            {
                var nextDestinations = destination.NextDestinationIDs;
                if (nextDestinations != null)
                {
                    foreach (string nextDestination in nextDestinations)
                    {
                        // The Contains check keeps the unlocked list free of duplicates when
                        // several constructions or rewards unlock the same destination.
                        if (!parentContext.Structure.Slot.UnlockedDestinations.Contains(nextDestination))
                        {
                            parentContext.Structure.Slot.UnlockedDestinations.Add(nextDestination);
                        }
                    }
                }
            }
        }

        public string Type
        {
            get => typeProperty.Value;
            set => typeProperty.Value = value;
        }

        public string TypeIcon
        {
            get => typeIconProperty.Value;
            set => typeIconProperty.Value = value;
        }

        public string DestinationId
        {
            get => destinationIdProperty.Value;
            set => destinationIdProperty.Value = value;
        }

        public string DestinationTitle
        {
            get => destinationTitleProperty.Value;
            set => destinationTitleProperty.Value = value;
        }

        /// <summary>
        /// Missions show no tier prefix; a tier 3 destination shows "3: ".
        /// </summary>
        public string DestinationTier => destination.IsMission ? string.Empty : destination.Tier + ": ";

        public string Icon
        {
            get => iconProperty.Value;
            set => iconProperty.Value = value;
        }

        public double Factor
        {
            get => factorProperty.Value;
            set => factorProperty.Value = value;
        }

        public bool IsSelected
        {
            get => isSelectedProperty.Value;
            set => isSelectedProperty.Value = value;
        }

        public bool CanCollect
        {
            get => canCollectProperty.Value;
            set => canCollectProperty.Value = value;
        }

        public string UnlockString
        {
            get => unlockStringProperty.Value;
            set => unlockStringProperty.Value = value;
        }

        public string RewardIcon
        {
            get => rewardIconProperty.Value;
            set => rewardIconProperty.Value = value;
        }

        public double RewardAmount
        {
            get => rewardAmountProperty.Value;
            set => rewardAmountProperty.Value = value;
        }

        public double ResourcePerSecond
        {
            get => resourcePerSecondProperty.Value;
            set => resourcePerSecondProperty.Value = value;
        }

        public double ResourcePerCylcle
        {
            get => resourcePerCylcleProperty.Value;
            set => resourcePerCylcleProperty.Value = value;
        }

        public bool IsMission
        {
            get => isMissionProperty.Value;
            set => isMissionProperty.Value = value;
        }

        public string MissionTimeLeftProperty
        {
            get => missionTimeLeftProperty.Value;
            set => missionTimeLeftProperty.Value = value;
        }

        /// <summary>
        /// Recomputed on every read. Event slots use their event type's mission. Other slots use
        /// "MissionTutorial" while the player holds at least one of it, and "Mission1" otherwise.
        /// The answer can therefore differ between construction and collection.
        /// </summary>
        private string currentMissionTransaction => parentContext.Structure.Slot.IsEvent ? Definitions.GetEventType(parentContext.Structure.Slot.StructureId).EventMission : (Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount("MissionTutorial") >= 1 ? "MissionTutorial" : "Mission1");

        public void OnClickSelect()
        {
            IsSelected = true;
            // The parent's SetNewDestination rebuilds every card, so this instance is replaced
            // right after the call.
            parentContext.SetNewDestination(DestinationId);
        }

        private string getIconForMission(string missionTransaction)
        {
            var transaction = Melnovia.MelnoviaMain.Instance.DataManager.GetTransactionDefinition(missionTransaction);
            // Prefers the single Result and falls back to the first entry of Results. The icon is
            // the one defined for that result's resource type.
            var result = transaction.Result != null ? transaction.Result : transaction.Results[0];
            return Definitions.GetResourceDefinition(result.Type).Icon;
        }

        public void OnClickReward()
        {
            // Read before the reward is applied, because the mission branch switches the structure
            // to another destination, which changes what CurrentDestinationDefinition returns.
            var nextDestinations = parentContext.Structure.CurrentDestinationDefinition.NextDestinationIDs;
            if (IsMission)
            {
                parentContext.Structure.Game.ApplyReward(currentMissionTransaction);
                // Removal is only queued here; the parent takes the card out of its collection on
                // its next Update.
                parentContext.RemoveDestination(this);
                // The last entry of the unlocked list becomes the new target, so the structure
                // leaves the finished mission.
                parentContext.SetNewDestination(
                    parentContext.Structure.Slot.UnlockedDestinations.Last());
                parentContext.Structure.RemoveMission();

                parentContext.Structure.Game.SaveData.MissionsCompleted++;
                parentContext.Structure.Game.BonusManager.MissionsCompletedChange();
                parentContext.Structure.Game.UpdateMissionsCompleted();
                string icon = getIconForMission(currentMissionTransaction);
                // The feedback is assigned and then set back to null, so SelectedStructureContext
                // holds no feedback after this step.
                parentContext.GetParentContext().GetParentContext().SelectedStructureContext.Feedback = new ItemShopItemFeedbackContext(false, icon, string.Empty, ItemFeedbackTarget.Inventory);
                parentContext.GetParentContext().GetParentContext().SelectedStructureContext.Feedback = null;

                Melnovia.Tracking.TrackEvent("MissionCompleted");
            }
            else
            {
                parentContext.Structure.Game.ApplyReward(DestinationId);
            }
            if (nextDestinations != null)
            {
                foreach (string nextDestination in nextDestinations)
                {
                    if (!parentContext.Structure.Slot.UnlockedDestinations.Contains(nextDestination))
                    {
                        parentContext.Structure.Slot.UnlockedDestinations.Add(nextDestination);
                    }
                }

                // Rebuilding after unlocking lets a newly unlocked higher tier replace the card
                // offered for its resource type.
                parentContext.CheckForDestinations();
            }

            // Collecting ends here. Update turns CanCollect on again only while the reward item is
            // still held.
            CanCollect = false;

            if (RewardIcon.Equals("UI-Human"))
            {
                parentContext.RefillGameCharacters();
                parentContext.GetParentContext().GetParentContext().Model.BonusManager.CharacterAmountsChange();
            }

            // Destination leaderboards are updated only for regular slots, not for event slots.
            if (!parentContext.Structure.Slot.IsEvent)
            {
                parentContext.Structure.UpdateDestinationLeaderboards();
            }
        }

        #region Implemented Methods

        public override void Update(float elapsed)
        {
            // CanCollect needs three things: this card is selected, the structure has arrived, and
            // the matching item has an amount above zero. That item is the current mission
            // transaction for missions and the destination ID otherwise.
            CanCollect = IsSelected && parentContext.Structure.ReachedDestination;
            if (CanCollect)
            {
                if (IsMission)
                {
                    CanCollect = Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount(currentMissionTransaction) > 0;
                }
                else
                {
                    CanCollect = Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount(DestinationId) > 0;
                }
            }
        }

        #endregion
    }
}
