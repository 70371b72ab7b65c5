/*
 * Describes one event reward: the destination to reach, shown by its tier, and one display item
 * for each result of its payout transaction. Update re-evaluates whether the reward is reached
 * from the destination's item amount and switches the item contexts on or off to match.
 */
using System.Collections.Generic;

using Slash.Unity.DataBind.Core.Data;

using Melnovia;

namespace IdleRocket
{
	public class EventRewardContext : UpdatedContext
	{
		private readonly Property<string> destinationToReachProperty = new Property<string>();
		private readonly Property<Collection<ItemShopItemContext>> rewardsProperty = new Property<Collection<ItemShopItemContext>>();
		private readonly Property<bool> IsReachedProperty = new Property<bool>();
		/// <summary>
		/// Name of the transaction that pays this reward; EventInformationContext.ClaimReward
		/// executes it.
		/// </summary>
		public string TransactionName;
		private readonly Property<string> trophyImageProperty = new Property<string>();
		/// <summary>
		/// Destination id whose item amount decides IsReached.
		/// </summary>
		private string targetDestination;

		public EventRewardContext(KeyValuePair<string, string> eventReward, EventInformationContext parentContext)
		{
			// The key is a destination id, shown by its tier number. The value names both the
			// payout transaction and the resource whose icon becomes the trophy.
			DestinationToReach = Definitions.GetDestinationDefinition(eventReward.Key).Tier.ToString();
			targetDestination = eventReward.Key;
			Rewards = new Collection<ItemShopItemContext>();

			TransactionName = eventReward.Value;
			TrophyImage = Definitions.GetResourceDefinition(TransactionName).Icon;
			TransactionDefinition rewardTransaction =
				MelnoviaMain.Instance.DataManager.GetTransactionDefinition(eventReward.Value);
			foreach (TransactionDefinition.TransactionResult result in rewardTransaction.Results)
			{

				// One display item per transaction result, carrying the result type and amount.
				Rewards.Add(new ItemShopItemContext(result.Type, ItemShopItemContext.ItemType.SpecialOffer, null,
					false, null,  result.Amount));
			}
		}

		public string DestinationToReach
		{
			get { return destinationToReachProperty.Value; }
			set { destinationToReachProperty.Value = value; }
		}

		public Collection<ItemShopItemContext> Rewards
		{
			get { return rewardsProperty.Value; }
			set { rewardsProperty.Value = value; }
		}

		public bool IsReached
		{
			get { return IsReachedProperty.Value; }
			set { IsReachedProperty.Value = value; }
		}

		public string TrophyImage
		{
			get { return trophyImageProperty.Value; }
			set { trophyImageProperty.Value = value; }
		}

		public override void Update(float elapsed)
		{
			// Reached means the item amount stored under the destination id is exactly zero; any
			// other amount, for example 1, leaves it unreached.
			IsReached = MelnoviaMain.Instance.DataManager.GetItemAmount(targetDestination) == 0;
			foreach (ItemShopItemContext context in Rewards)
			{
				context.IsActive = IsReached;
			}
		}
	}
}
