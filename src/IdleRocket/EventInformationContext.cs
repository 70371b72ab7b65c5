/*
 * Feeds the event information panel. The constructor copies the title, descriptions and character
 * image from an event type definition, and wraps each reward of the save data's announced event in
 * an EventRewardContext. Each Update turns the phase flags PreEvent, InEvent and PostEvent into a
 * localized countdown in TimeLeft and refreshes the rewards; this class never sets those flags
 * itself. ClaimReward pays out reached rewards, then clears the event from the save data and
 * refreshes the game views. JoinEvent adds the event structure.
 */
using Melnovia;

using Slash.Unity.DataBind.Core.Data;

using UnityEngine;

namespace IdleRocket
{
	public class EventInformationContext : UpdatedContext
	{
		private readonly Property<string> titleProperty = new Property<string>();
		private readonly Property<string> descriptionProperty = new Property<string>();
		private readonly Property<string> characterImageProperty = new Property<string>();
		private readonly Property<string> timeLeftProperty = new Property<string>();
		private readonly Property<bool> preEventProperty = new Property<bool>();
		private readonly Property<bool> postEventProperty = new Property<bool>();
		private readonly Property<bool> inEventProperty = new Property<bool>();
		private readonly Property<bool> joinedEventProperty = new Property<bool>();
		private readonly Property<Collection<EventRewardContext>> rewardsProperty = new Property<Collection<EventRewardContext>>();
		private readonly Property<bool> CanCollectProperty = new Property<bool>();
		private readonly Property<string> shortDescriptionProperty = new Property<string>();
		private readonly Property<ItemShopItemFeedbackContext> feedbackProperty = new Property<ItemShopItemFeedbackContext>();
		/// <summary>
		/// Game context used to reach the save data, the structures, the character overview and the
		/// item shop.
		/// </summary>
		private IdleRocketGameContext parentContext;

		public EventInformationContext(IdleRocketGameContext parentContext, string eventTitle)
		{
			this.parentContext = parentContext;
			EventTypeDefinition currentEventType = Definitions.GetEventType(eventTitle);
			Title = currentEventType.Title;
			Description = currentEventType.Description;
			ShortDescription = currentEventType.ShortDescription;
			CharacterImage = currentEventType.EventInformationCharacter;
			Rewards = new Collection<EventRewardContext>();
			// Rewards come from the announced event in the save data, not from eventTitle, so the
			// two lookups can name different events.
			EventDefinition currentEvent = Definitions.GetEvent(parentContext.Model.SaveData.AnnouncedEvent);
			foreach (var item in currentEvent.Rewards)
			{
				// Each entry pairs a destination id with a transaction name, and the reward
				// context keeps this panel as its parent.
				Rewards.Add(new EventRewardContext(item, this));
			}
		}

		public string Title
		{
			get { return titleProperty.Value; }
			set { titleProperty.Value = value; }
		}

		public string Description
		{
			get { return descriptionProperty.Value; }
			set { descriptionProperty.Value = value; }
		}

		public string CharacterImage
		{
			get { return characterImageProperty.Value; }
			set { characterImageProperty.Value = value; }
		}

		public string TimeLeft
		{
			get { return timeLeftProperty.Value; }
			set { timeLeftProperty.Value = value; }
		}

		public bool PreEvent
		{
			get { return preEventProperty.Value; }
			set { preEventProperty.Value = value; }
		}

		public bool PostEvent
		{
			get { return postEventProperty.Value; }
			set { postEventProperty.Value = value; }
		}

		public bool InEvent
		{
			get { return inEventProperty.Value; }
			set { inEventProperty.Value = value; }
		}

		public bool JoinedEvent
		{
			get { return joinedEventProperty.Value; }
			set { joinedEventProperty.Value = value; }
		}

		public Collection<EventRewardContext> Rewards
		{
			get { return rewardsProperty.Value; }
			set { rewardsProperty.Value = value; }
		}

		public bool CanCollect
		{
			get { return CanCollectProperty.Value; }
			set { CanCollectProperty.Value = value; }
		}

		public string ShortDescription
		{
			get { return shortDescriptionProperty.Value; }
			set { shortDescriptionProperty.Value = value; }
		}

		public ItemShopItemFeedbackContext Feedback
		{
			get { return feedbackProperty.Value; }
			set { feedbackProperty.Value = value; }
		}

		public override void Update(float elapsed)
		{
			float remainingTime = 0;
			// PreEvent counts only while neither of the other flags is set, and InEvent wins over
			// PostEvent. With no flag set, TimeLeft keeps its last value.
			if (PreEvent && !InEvent && !PostEvent)
			{
				remainingTime = MelnoviaMain.Instance.DataManager.GetTimeToPromoStart(parentContext.Model.SaveData.AnnouncedEvent);
				TimeLeft = string.Format(Lean.LeanLocalization.GetTranslationText("EventAnnouncementFormat"), LocaHelper.AsTimeString(remainingTime));
			}
			else if (InEvent)
			{
				remainingTime = MelnoviaMain.Instance.DataManager.GetRemainingPromoTime(parentContext.Model.SaveData.AnnouncedEvent);
				TimeLeft = string.Format(Lean.LeanLocalization.GetTranslationText("EventRunningFormat"), LocaHelper.AsTimeString(remainingTime));
			}
			else if (PostEvent)
			{
				// After the event, the claim deadline is read from the promo named by the event id
				// plus the Announcement suffix; for example, an announced event X gives
				// XAnnouncement.
				remainingTime = MelnoviaMain.Instance.DataManager.GetRemainingPromoTime(parentContext.Model.SaveData.AnnouncedEvent + "Announcement");
				TimeLeft = string.Format(Lean.LeanLocalization.GetTranslationText("EventClaimUntilFormat"), LocaHelper.AsTimeString(remainingTime));
			}

			// Nothing here sets CanCollect back to false, so once any reward reports IsReached the
			// flag stays true for the life of this context.
			for (int i = 0; i < Rewards.Count; i++)
			{
				Rewards[i].Update(elapsed);
				if (Rewards[i].IsReached){
					CanCollect = true;
				}
			}
		}

		public void ClaimReward()
		{
			
			for (int i = 0; i < Rewards.Count; i++)
			{
				if (Rewards[i].IsReached)
				{
					// Runs the reward transaction once; the results read below come from the same
					// definition and only drive the feedback display.
					MelnoviaMain.Instance.DataManager.ExecuteTransaction(Rewards[i].TransactionName, false, true, 1);
					Debug.LogError(Rewards[i].TransactionName);
					TransactionDefinition transactionDef = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(Rewards[i].TransactionName);
					foreach (TransactionDefinition.TransactionResult result in transactionDef.Results)
					{
						// Result types containing Char get no feedback. Premium gets one feedback
						// with the amount as text. Any other type gets one inventory feedback per
						// unit, each assignment replacing the previous one; for example, an amount
						// of 3 assigns Feedback three times.
						if (result.Type.Contains("Char")) continue;
						if (result.Type.Equals("Premium"))
						{
							Feedback = new ItemShopItemFeedbackContext(false, Definitions.GetResourceDefinition(result.Type).Icon, result.Amount.ToString(), ItemFeedbackTarget.Premium);
						}
						else
						{
							for (int j = 0; j < result.Amount; j++)
							{
								Feedback = new ItemShopItemFeedbackContext(false, Definitions.GetResourceDefinition(result.Type).Icon, string.Empty, ItemFeedbackTarget.Inventory);
							}
						}
					}
					// EventReset runs after every reached reward, so two reached rewards run it
					// twice; Feedback is then cleared.
					MelnoviaMain.Instance.DataManager.ExecuteTransaction("EventReset", false, true, 1);
					Feedback = null;
				}
			}
			// This cleanup runs whether or not any reward was reached. It removes the event
			// structures and nulls both event ids in the save data. It then refreshes the slot
			// display, the selected structure, the characters and the inventory boxes to match.
			parentContext.Model.RemoveEventStructures();
			parentContext.Model.SaveData.AnnouncedEvent = null;
			parentContext.Model.SaveData.CurrentEvent = null;
			parentContext.Model.ForceRebuildSlotDisplay = true;
			parentContext.AllStructures[0].OnSelectNewStructure();
			parentContext.CharacterOverview.FillCharacters();
			parentContext.CharacterOverview.UpdateCharacters();
			parentContext.ItemShop.FillInventoryBoxes();


			parentContext.ToggleEventInformationDisplay(true);
		}

		public void JoinEvent()
		{
			// Adds the event structure to the model and records the join for tracking; it does not
			// change the phase flags.
			parentContext.Model.AddEventStructure();
			Tracking.TrackEvent("EventJoined");
			
		}
	}
}
