/*
 * Serves as the root data-binding context for the game's UI. It wraps an IdleRocketGame model,
 * exposes many bindable values through Property, BoolProperty and DoubleProperty fields, and owns
 * the child contexts for the HUD, tutorial, shop, offline progress, events and popups. Each frame,
 * Update copies resources, multipliers and boost timers out of the model and the DataManager. It
 * rebuilds the structure and slot lists when the structure count, the event state or a force flag
 * changes, then drives the child contexts' updates. Every method that opens or closes a blocking
 * popup recomputes BlockForPopup, and the back button closes popups one at a time in
 * closeTopPopup's priority order. On suspend, local notifications are cancelled and rescheduled
 * from mission, wheel and tier-upgrade timers.
 */
using System;
using UnityEngine;
using Slash.Unity.DataBind.Core.Data;
using Assets.SimpleAndroidNotifications;
using Lean;
using Melnovia;

namespace IdleRocket
{
    /// <summary>
    /// Overrides RootContext's Update and OnSuspend hooks. Only the constructor that takes a game
    /// yields a working instance: the parameterless one leaves Model and most child contexts null,
    /// and Update dereferences them.
    /// </summary>
    public class IdleRocketGameContext : RootContext
    {
        #region DataBinding
        /// <summary>
        /// Both collections are created once and are cleared and refilled in place by
        /// rebuildStructures. AllStructures holds only StructureContext entries. AllSlots holds
        /// those same contexts, then empty SlotContext placeholders, then, when no event structure
        /// was built, one trailing event or generic slot.
        /// </summary>
        private readonly Property<Collection<StructureContext>> allStructuresProperty = new Property<Collection<StructureContext>>(new Collection<StructureContext>());
        private readonly Property<Collection<SlotContext>> allSlotsProperty = new Property<Collection<SlotContext>>(new Collection<SlotContext>());
        private readonly Property<CharacterOverviewContext> characterOverviewProperty = new Property<CharacterOverviewContext>();
        private readonly Property<StructureContext> selectedStructureContextProperty = new Property<StructureContext>();
        private readonly Property<StructureHUDContext> rocketHUDProperty = new Property<StructureHUDContext>();
        /// <summary>
        /// Created at field initialisation rather than in the constructor, so it exists even for an
        /// instance built with the parameterless constructor.
        /// </summary>
        private readonly Property<BuyModeContext> buyModeContextProperty = new Property<BuyModeContext>(new BuyModeContext());
        private readonly Property<TutorialContext> tutorialContextProperty = new Property<TutorialContext>();
        private readonly Property<OfflineContext> offlineContextProperty = new Property<OfflineContext>();
        private readonly Property<ResourceContext> moneyContextProperty = new Property<ResourceContext>();
        private readonly Property<ResourceContext> scienceContextProperty = new Property<ResourceContext>();
        private readonly Property<ResourceContext> premiumContextProperty = new Property<ResourceContext>();
        private readonly Property<BoxOpeningContext> unlocksProperty = new Property<BoxOpeningContext>();
        private readonly Property<ItemShopContext> itemShopProperty = new Property<ItemShopContext>();
        private readonly Property<SkillContext> skillTooltipProperty = new Property<SkillContext>();
        private readonly Property<ItemShopItemContext> itemTooltipProperty = new Property<ItemShopItemContext>();
        private readonly Property<CloudSaveResultContext> cloudSaveResultProperty = new Property<CloudSaveResultContext>();
        private readonly Property<IAPBoxContext> iapBoxProperty = new Property<IAPBoxContext>();
        private readonly Property<StructureUnlockContext> structureUnlockProperty = new Property<StructureUnlockContext>();

        private readonly BoolProperty iapBoxDisplayedProperty = new BoolProperty();
        private readonly BoolProperty cloudSaveResultDisplayedProperty = new BoolProperty();
        private readonly BoolProperty characterTokenAvailableProperty = new BoolProperty();
        /// <summary>
        /// Initial values passed here only set the starting state; bound views read the current
        /// value through the public properties below.
        /// </summary>
        private readonly BoolProperty hideRocketHUDProperty = new BoolProperty(false);
        private readonly BoolProperty showOverviewProperty = new BoolProperty(false);
        private readonly BoolProperty showCharacterOverviewProperty = new BoolProperty();
        private readonly BoolProperty skillToolTipDisplayedProperty = new BoolProperty();
        private readonly BoolProperty itemToolTipDisplayedProperty = new BoolProperty();
        /// <summary>
        /// Set true by openOfflineProgress and cleared by CloseOfflinePopup. It is one of the flags
        /// that updateBlockForPopup ORs into BlockForPopup.
        /// </summary>
        private readonly BoolProperty showOfflineProgressProperty = new BoolProperty(false);
        /// <summary>
        /// Within this class it is written only by updateBlockForPopup and openOfflineProgress. It
        /// gates back-button handling and CanOpenAutoPopup.
        /// </summary>
        private readonly BoolProperty blockForPopupProperty = new BoolProperty(false);
        /// <summary>
        /// Armed by the first back press that finds nothing to close. It drops back to false once
        /// waitForQuitTime runs out.
        /// </summary>
        private readonly BoolProperty waitForQuitProperty = new BoolProperty(false);
        private readonly BoolProperty characterUnlockedProperty = new BoolProperty();

        /// <summary>
        /// Starts at -1 rather than 0 until the first Update copies the saved Money amount into it.
        /// </summary>
        private readonly DoubleProperty moneyProperty = new DoubleProperty(-1);
        private readonly DoubleProperty scienceProperty = new DoubleProperty();
        private readonly DoubleProperty premiumProperty = new DoubleProperty();
        private readonly DoubleProperty characterTokenProperty = new DoubleProperty();

        /// <summary>
        /// These three hold formatted remaining-time strings, or null when the matching boost has
        /// no time left. Update refreshes them at most every half second.
        /// </summary>
        private readonly Property<string> moneyBoostRemainingProperty = new Property<string>();
        private readonly Property<string> scienceBoostRemainingProperty = new Property<string>();
        private readonly Property<string> eventBoostRemainingProperty = new Property<string>();

        private readonly Property<VideoBoostContext> videoBoostProperty = new Property<VideoBoostContext>();
        private readonly Property<CrossPromoContext> crossPromoProperty = new Property<CrossPromoContext>();
        private readonly Property<RatingContext> ratingProperty = new Property<RatingContext>();
        private readonly Property<OptionsContext> optionsProperty = new Property<OptionsContext>();
        private readonly Property<InfoPopupContext> infoPopupProperty = new Property<InfoPopupContext>();

        private readonly BoolProperty listPopupDisplayedProperty = new BoolProperty();
        private readonly Property<ListViewContext> ListPopupProperty = new Property<ListViewContext>();
        /// <summary>
        /// The tooltip positions are the context's position raised by 20 on y. They are set only
        /// when a non-null context is toggled.
        /// </summary>
        private readonly Property<Vector3> skillTooltipPositionProperty = new Property<Vector3>();
        private readonly Property<Vector3> itemTooltipPositionProperty = new Property<Vector3>();
        private readonly BoolProperty iapDisplayedProperty = new BoolProperty();
        private readonly BoolProperty isLoadingProperty = new BoolProperty();

        private readonly BoolProperty purchaseConfirmationDisplayedProperty = new BoolProperty();
        private readonly Property<PurchaseConfirmationContext> purchaseConfirmationProperty = new Property<PurchaseConfirmationContext>();
        private readonly BoolProperty itemShopDisplayedProperty = new BoolProperty();
        private readonly BoolProperty structureUnlockDisplayedProperty = new BoolProperty();

        private readonly BoolProperty menuDisplayedProperty = new BoolProperty();
        private readonly BoolProperty showOptionsProperty = new BoolProperty();
        /// <summary>
        /// Holds the formatted SecondsToForcedSync while the DataManager reports SyncRequired, and
        /// string.Empty otherwise.
        /// </summary>
        private readonly Property<string> syncForceTimerProperty = new Property<string>();
        private readonly BoolProperty displaySyncForceTimerProperty = new BoolProperty();

        private readonly BoolProperty hardResetDisplayedProperty = new BoolProperty();
        private readonly Property<AchievementOverviewContext> achievementOverviewProperty = new Property<AchievementOverviewContext>();
        private readonly BoolProperty achievementOverviewDisplayedProperty = new BoolProperty();

        private readonly BoolProperty specialOfferAvailableProperty = new BoolProperty();

        private readonly Property<PrestigeContext> PrestigeContextProperty = new Property<PrestigeContext>();
        private readonly BoolProperty prestigeDisplayedProperty = new BoolProperty();

        private readonly Property<WheelOfFortuneContext> wheelOfFortuneProperty = new Property<WheelOfFortuneContext>();
        private readonly BoolProperty wheelOfFortuneDisplayedProperty = new BoolProperty();

        private readonly BoolProperty rollFailDisplayedProperty = new BoolProperty();

        /// <summary>
        /// MoneyIncome and ScienceIncome are per-second rates shown for either the selected event
        /// structure or the whole game. The Base…Sum values add up BaseIncome over active
        /// structures, grouped by the destination's income type.
        /// </summary>
        private readonly DoubleProperty moneyIncomeProperty = new DoubleProperty();
        private readonly DoubleProperty baseMoneyIncomeSumProperty = new DoubleProperty();
        private readonly DoubleProperty scienceIncomeProperty = new DoubleProperty();
        private readonly DoubleProperty baseScienceIncomeSumProperty = new DoubleProperty();

        private readonly Property<GenericPopupContext> genericPopupProperty = new Property<GenericPopupContext>();
        private readonly BoolProperty genericPopupDisplayedProperty = new BoolProperty();

        /// <summary>
        /// Filled every Update from BonusManager.GetMultiplier with the index pairs (0,0), (1,0),
        /// (0,1) and (1,1). The first index is the same one used when the money (0) and science (1)
        /// totals are multiplied.
        /// </summary>
        private readonly DoubleProperty moneyIncomeBoostMultiplierProperty = new DoubleProperty();
        private readonly DoubleProperty scienceIncomeBoostMultiplierProperty = new DoubleProperty();
        private readonly DoubleProperty moneyIncomeAchievementsMultiplierProperty = new DoubleProperty();
        private readonly DoubleProperty scienceIncomeAchievementsMultiplierProperty = new DoubleProperty();
        /// <summary>
        /// Holds the PremiumMultiplier item amount, raised by one in Update while an income promo
        /// is current.
        /// </summary>
        private readonly Property<double> premiumMultiplierProperty = new Property<double>();

        private readonly Property<EventInformationContext> eventInformationProperty = new Property<EventInformationContext>();
        private readonly Property<bool> eventInformationDisplayedProperty = new Property<bool>();
        private readonly Property<bool> eventTeaserDisplayedProperty = new Property<bool>();
        private readonly Property<bool> eventButtonDisplayedProperty = new Property<bool>();
        private readonly Property<bool> joinedEventProperty = new Property<bool>();

        private readonly BoolProperty allowSpeedUpProperty = new BoolProperty(false);
        private readonly Property<bool> incomePromoActiveProperty = new Property<bool>();
        #endregion

        /// <summary>
        /// Length, in seconds, of the window in which a second back press quits.
        /// </summary>
        private const float WAIT_FOR_QUIT_TIME = 3f;
        /// <summary>
        /// Counted down with Time.deltaTime in handleBackButton, not with the elapsed value passed
        /// to Update.
        /// </summary>
        private float waitForQuitTime;
        /// <summary>
        /// Decreased by elapsed each Update. When it drops below zero the boost strings are
        /// refreshed and it is reset to 0.5. Starting at 0, the first Update with a positive
        /// elapsed refreshes them.
        /// </summary>
        private float updateTimer = 0f;
        /// <summary>
        /// Frame countdown. Update decrements it while it is 0 or more, and calls
        /// RocketHUD.UpdateAchievementsInfluenceInfo once, on the frame it reads 0. Starting from
        /// 50, that is the 51st Update, after which it rests at -1 and nothing more happens.
        /// </summary>
        private int waitForAchievementBonusTicks = 50;

        /// <summary>
        /// Previous frame's announced and current event ids, compared in Update to detect a change
        /// that needs a slot rebuild. Both start null, so any non-null announced event forces a
        /// rebuild on the first Update.
        /// </summary>
        private string oldEventAnnouncement;
        private string oldEvent;

        /// <summary>
        /// Order matters here. RocketHUD is created before the first selection so
        /// onSelectionChanged can notify it. All contexts read by updateBlockForPopup exist before
        /// OpenPopup. AllStructures[0] needs at least one model structure with a saved slot, or the
        /// lookup fails.
        /// </summary>
        public IdleRocketGameContext(IdleRocketGame game)
        {
            Model = game;

            TutorialContext = new TutorialContext(game, this);
            VideoBoost = new VideoBoostContext(game, this);
            CrossPromo = new CrossPromoContext(game, this);
            Rating = new RatingContext(game, this);
            RocketHUD = new StructureHUDContext(game, this);
            Options = new OptionsContext(this);
            InfoPopup = new InfoPopupContext(this);
            AchievementOverview = new AchievementOverviewContext(this);
            // Starts with the Premium type and nothing needed. ToggleIapShop and
            // ToggleIapShopContext replace it with a fresh box on each opening.
            IapBox = new IAPBoxContext("Premium", 0.0, this);

            // An info popup may already be pending at construction. OpenPopup only recomputes
            // BlockForPopup so the rest of the UI is blocked behind it.
            if (InfoPopup.ShowInfoPopup)
            {
                OpenPopup();
            }

            // Runs while SelectedStructureContext is still null, so the rebuild cannot reassign a
            // selection. The next line then picks the first rebuilt structure.
            rebuildStructures();
            SelectedStructureContext = AllStructures[0];
            // The initial names and amounts come from the fixed Money and Science keys. From the
            // first Update on, these contexts follow the selected structure's two resources
            // instead.
            MoneyContext = new ResourceContext("UI-ResourceMoney", "Money", game.SaveData.Resources["Money"]);
            ScienceContext = new ResourceContext("UI-ResourceScience", "Science", game.SaveData.Resources["Science"]);
            // Premium is an inventory item in the DataManager, not an entry of SaveData.Resources.
            PremiumContext = new ResourceContext("UI-ResourceStardust",
                "Premium", MelnoviaMain.Instance.DataManager.GetItemAmount("Premium"));

            OfflineContext = new OfflineContext(game, this);
            CharacterOverview = new CharacterOverviewContext(this);
            ItemShop = new ItemShopContext(this);
            WheelOfFortune = new WheelOfFortuneContext(this);
            SyncForceTimer = string.Empty;
            PrestigeContext = new PrestigeContext(this);
            // Called once with zero elapsed so the prestige context has been updated before the
            // first frame's Update.
            PrestigeContext.Update(0);

            // Speed-up tapping is controlled by a remote constant and defaults to false.
            AllowSpeedUp = Constants.Instance.GetRemoteBool("AllowSpeedUpTapping", false, true);

            // Read only here; later changes to UseCloudSave are not reflected in IapDisplayed.
            IapDisplayed = MelnoviaMain.Instance.DataManager.UseCloudSave;
        }

        public IdleRocketGameContext()
        {
        }

        /// <summary>
        /// Always reports true, whichever constructor was used.
        /// </summary>
        public override bool Initialized
        {
            get
            {
                return true;
            }
        }

        public Collection<StructureContext> AllStructures
        {
            get { return this.allStructuresProperty.Value; }
            set { this.allStructuresProperty.Value = value; }
        }

        public Collection<SlotContext> AllSlots
        {
            get { return this.allSlotsProperty.Value; }
            set { this.allSlotsProperty.Value = value; }
        }

        public CharacterOverviewContext CharacterOverview
        {
            get { return this.characterOverviewProperty.Value; }
            set { this.characterOverviewProperty.Value = value; }
        }

        /// <summary>
        /// Every assignment, even of the same context, runs onSelectionChanged, which hides all
        /// overview panels. rebuildStructures reassigns the selection to the rebuilt context, so a
        /// rebuild also closes any open panel.
        /// </summary>
        public StructureContext SelectedStructureContext
        {
            get { return this.selectedStructureContextProperty.Value; }
            set 
            {
                this.selectedStructureContextProperty.Value = value;
                // Runs after the value is stored, so onSelectionChanged reads the new selection.
                onSelectionChanged();
            }
        }

        public StructureHUDContext RocketHUD
        {
            get { return this.rocketHUDProperty.Value; }
            set { this.rocketHUDProperty.Value = value; }
        }

        public BuyModeContext BuyModeContext
        {
            get { return this.buyModeContextProperty.Value; }
            set { this.buyModeContextProperty.Value = value; }
        }

        public TutorialContext TutorialContext
        {
            get { return this.tutorialContextProperty.Value; }
            set { this.tutorialContextProperty.Value = value; }
        }

        public OfflineContext OfflineContext
        {
            get { return this.offlineContextProperty.Value; }
            set { this.offlineContextProperty.Value = value; }
        }

        public ResourceContext MoneyContext
        {
            get { return this.moneyContextProperty.Value; }
            set { this.moneyContextProperty.Value = value; }
        }

        public ResourceContext ScienceContext
        {
            get { return this.scienceContextProperty.Value; }
            set { this.scienceContextProperty.Value = value; }
        }

        public ResourceContext PremiumContext
        {
            get { return this.premiumContextProperty.Value; }
            set { this.premiumContextProperty.Value = value; }
        }

        public BoxOpeningContext Unlocks
        {
            get { return this.unlocksProperty.Value; }
            set { this.unlocksProperty.Value = value; }
        }

        public ItemShopContext ItemShop
        {
            get { return this.itemShopProperty.Value; }
            set { this.itemShopProperty.Value = value; }
        }

        public SkillContext SkillTooltip
        {
            get { return this.skillTooltipProperty.Value; }
            set { this.skillTooltipProperty.Value = value; }
        }

        public ItemShopItemContext ItemTooltip
        {
            get { return this.itemTooltipProperty.Value; }
            set { this.itemTooltipProperty.Value = value; }
        }

        public CloudSaveResultContext CloudSaveResult
        {
            get { return this.cloudSaveResultProperty.Value; }
            set { this.cloudSaveResultProperty.Value = value; }
        }

        public IAPBoxContext IapBox
        {
            get { return this.iapBoxProperty.Value; }
            set { this.iapBoxProperty.Value = value; }
        }

        public StructureUnlockContext StructureUnlock
        {
            get { return this.structureUnlockProperty.Value; }
            set { this.structureUnlockProperty.Value = value; }
        }

        public bool IapBoxDisplayed
        {
            get { return this.iapBoxDisplayedProperty.Value; }
            set { this.iapBoxDisplayedProperty.Value = value; }
        }

        public bool CloudSaveResultDisplayed
        {
            get { return this.cloudSaveResultDisplayedProperty.Value; }
            set { this.cloudSaveResultDisplayedProperty.Value = value; }
        }

        public bool CharacterTokenAvailable
        {
            get { return this.characterTokenAvailableProperty.Value; }
            set { this.characterTokenAvailableProperty.Value = value; }
        }

        public bool HideRocketHUD
        {
            get { return hideRocketHUDProperty.Value; }
            set { hideRocketHUDProperty.Value = value; }
        }

        public bool ShowOverview
        {
            get { return this.showOverviewProperty.Value; }
            set { this.showOverviewProperty.Value = value; }
        }

        public bool ShowCharacterOverview
        {
            get { return this.showCharacterOverviewProperty.Value; }
            set { this.showCharacterOverviewProperty.Value = value; }
        }

        public bool SkillToolTipDisplayed
        {
            get { return this.skillToolTipDisplayedProperty.Value; }
            set { this.skillToolTipDisplayedProperty.Value = value; }
        }

        public bool ItemToolTipDisplayed
        {
            get { return this.itemToolTipDisplayedProperty.Value; }
            set { this.itemToolTipDisplayedProperty.Value = value; }
        }

        public bool ShowOfflineProgress
        {
            get { return this.showOfflineProgressProperty.Value; }
            set { this.showOfflineProgressProperty.Value = value; }
        }

        public bool BlockForPopup
        {
            get { return this.blockForPopupProperty.Value; }
            set { this.blockForPopupProperty.Value = value; }
        }

        public bool WaitForQuit
        {
            get { return this.waitForQuitProperty.Value; }
            set { this.waitForQuitProperty.Value = value; }
        }

        public bool CharacterUnlocked
        {
            get { return this.characterUnlockedProperty.Value; }
            set { this.characterUnlockedProperty.Value = value; }
        }

        public double Money
        {
            get { return this.moneyProperty.Value; }
            set { this.moneyProperty.Value = value; }
        }

        public double Science
        {
            get { return this.scienceProperty.Value; }
            set { this.scienceProperty.Value = value; }
        }

        public double Premium
        {
            get { return this.premiumProperty.Value; }
            set { this.premiumProperty.Value = value; }
        }

        public double CharacterToken
        {
            get { return this.characterTokenProperty.Value; }
            set { this.characterTokenProperty.Value = value; }
        }

        public string MoneyBoostRemaining
        {
            get { return moneyBoostRemainingProperty.Value; }
            set { moneyBoostRemainingProperty.Value = value; }
        }

        public string ScienceBoostRemaining
        {
            get { return scienceBoostRemainingProperty.Value; }
            set { scienceBoostRemainingProperty.Value = value; }
        }

        public string EventBoostRemaining
        {
            get { return eventBoostRemainingProperty.Value; }
            set { eventBoostRemainingProperty.Value = value; }
        }

        public VideoBoostContext VideoBoost
        {
            get { return this.videoBoostProperty.Value; }
            set { this.videoBoostProperty.Value = value; }
        }

        public CrossPromoContext CrossPromo
        {
            get { return this.crossPromoProperty.Value; }
            set { this.crossPromoProperty.Value = value; }
        }

        public RatingContext Rating
        {
            get { return this.ratingProperty.Value; }
            set { this.ratingProperty.Value = value; }
        }

        public OptionsContext Options
        {
            get { return this.optionsProperty.Value; }
            set { this.optionsProperty.Value = value; }
        }

        public InfoPopupContext InfoPopup
        {
            get { return this.infoPopupProperty.Value; }
            set { this.infoPopupProperty.Value = value; }
        }

        public bool ListPopupDisplayed
        {
            get { return this.listPopupDisplayedProperty.Value; }
            set { this.listPopupDisplayedProperty.Value = value; }
        }

        public ListViewContext ListPopup
        {
            get { return this.ListPopupProperty.Value; }
            set { this.ListPopupProperty.Value = value; }
        }

        public Vector3 SkillTooltipPosition
        {
            get { return this.skillTooltipPositionProperty.Value; }
            set { this.skillTooltipPositionProperty.Value = value; }
        }

        public Vector3 ItemTooltipPosition
        {
            get { return this.itemTooltipPositionProperty.Value; }
            set { this.itemTooltipPositionProperty.Value = value; }
        }

        public bool IapDisplayed
        {
            get { return this.iapDisplayedProperty.Value; }
            set { this.iapDisplayedProperty.Value = value; }
        }

        public bool IsLoading
        {
            get { return this.isLoadingProperty.Value; }
            set { this.isLoadingProperty.Value = value; }
        }

        public bool PurchaseConfirmationDisplayed
        {
            get { return this.purchaseConfirmationDisplayedProperty.Value; }
            set { this.purchaseConfirmationDisplayedProperty.Value = value; }
        }

        public PurchaseConfirmationContext PurchaseConfirmation
        {
            get { return this.purchaseConfirmationProperty.Value; }
            set { this.purchaseConfirmationProperty.Value = value; }
        }

        public bool ItemShopDisplayed
        {
            get { return this.itemShopDisplayedProperty.Value; }
            set { this.itemShopDisplayedProperty.Value = value; }
        }

        public bool StructureUnlockDisplayed
        {
            get { return this.structureUnlockDisplayedProperty.Value; }
            set { this.structureUnlockDisplayedProperty.Value = value; }
        }

        public bool MenuDisplayed
        {
            get { return this.menuDisplayedProperty.Value; }
            set { this.menuDisplayedProperty.Value = value; }
        }

        public bool ShowOptions
        {
            get { return this.showOptionsProperty.Value; }
            set { this.showOptionsProperty.Value = value; }
        }

        public string SyncForceTimer
        {
            get { return syncForceTimerProperty.Value; }
            set { syncForceTimerProperty.Value = value; }
        }

        public bool DisplaySyncForceTimer
        {
            get { return displaySyncForceTimerProperty.Value; }
            set { displaySyncForceTimerProperty.Value = value; }
        }

        public bool HardResetDisplayed
        {
            get { return this.hardResetDisplayedProperty.Value; }
            set { this.hardResetDisplayedProperty.Value = value; }
        }

        public AchievementOverviewContext AchievementOverview
        {
            get { return this.achievementOverviewProperty.Value; }
            set { this.achievementOverviewProperty.Value = value; }
        }

        public bool AchievementOverviewDisplayed
        {
            get { return this.achievementOverviewDisplayedProperty.Value; }
            set { this.achievementOverviewDisplayedProperty.Value = value; }
        }

        public bool SpecialOfferAvailable
        {
            get { return this.specialOfferAvailableProperty.Value; }
            set { this.specialOfferAvailableProperty.Value = value; }
        }

        public PrestigeContext PrestigeContext
        {
            get { return this.PrestigeContextProperty.Value; }
            set { this.PrestigeContextProperty.Value = value; }
        }

        public bool PrestigeDisplayed
        {
            get { return this.prestigeDisplayedProperty.Value; }
            set { this.prestigeDisplayedProperty.Value = value; }
        }

        public WheelOfFortuneContext WheelOfFortune
        {
            get { return this.wheelOfFortuneProperty.Value; }
            set { this.wheelOfFortuneProperty.Value = value; }
        }

        public bool WheelOfFortuneDisplayed
        {
            get { return this.wheelOfFortuneDisplayedProperty.Value; }
            set { this.wheelOfFortuneDisplayedProperty.Value = value; }
        }

        public bool RollFailDisplayed
        {
            get { return this.rollFailDisplayedProperty.Value; }
            set { this.rollFailDisplayedProperty.Value = value; }
        }

        public double MoneyIncome
        {
            get { return this.moneyIncomeProperty.Value; }
            set { this.moneyIncomeProperty.Value = value; }
        }
        public double BaseMoneyIncomeSum
        {
            get { return this.baseMoneyIncomeSumProperty.Value; }
            set { this.baseMoneyIncomeSumProperty.Value = value; }
        }

        public double ScienceIncome
        {
            get { return this.scienceIncomeProperty.Value; }
            set { this.scienceIncomeProperty.Value = value; }
        }
        public double BaseScienceIncomeSum
        {
            get { return this.baseScienceIncomeSumProperty.Value; }
            set { this.baseScienceIncomeSumProperty.Value = value; }
        }

        public GenericPopupContext GenericPopup
        {
            get { return this.genericPopupProperty.Value; }
            set { this.genericPopupProperty.Value = value; }
        }

        public bool GenericPopupDisplayed
        {
            get { return this.genericPopupDisplayedProperty.Value; }
            set { this.genericPopupDisplayedProperty.Value = value; }
        }

        public double MoneyIncomeBoostMultiplier
        {
            get { return this.moneyIncomeBoostMultiplierProperty.Value; }
            set { this.moneyIncomeBoostMultiplierProperty.Value = value; }
        }

        public double ScienceIncomeBoostMultiplier
        {
            get { return this.scienceIncomeBoostMultiplierProperty.Value; }
            set { this.scienceIncomeBoostMultiplierProperty.Value = value; }
        }

        public double MoneyIncomeAchievementsMultiplier
        {
            get { return this.moneyIncomeAchievementsMultiplierProperty.Value; }
            set { this.moneyIncomeAchievementsMultiplierProperty.Value = value; }
        }

        public double ScienceIncomeAchievementsMultiplier
        {
            get { return this.scienceIncomeAchievementsMultiplierProperty.Value; }
            set { this.scienceIncomeAchievementsMultiplierProperty.Value = value; }
        }

        public double PremiumMultiplier
        {
            get { return this.premiumMultiplierProperty.Value; }
            set { this.premiumMultiplierProperty.Value = value; }
        }

        public EventInformationContext EventInformation
        {
            get { return this.eventInformationProperty.Value; }
            set { this.eventInformationProperty.Value = value; }
        }

        public bool EventInformationDisplayed
        {
            get { return this.eventInformationDisplayedProperty.Value; }
            set { this.eventInformationDisplayedProperty.Value = value; }
        }

        public bool EventTeaserDisplayed
        {
            get { return this.eventTeaserDisplayedProperty.Value; }
            set { this.eventTeaserDisplayedProperty.Value = value; }
        }

        public bool EventButtonDisplayed
        {
            get { return this.eventButtonDisplayedProperty.Value; }
            set { this.eventButtonDisplayedProperty.Value = value; }
        }

        public bool JoinedEvent
        {
            get { return this.joinedEventProperty.Value; }
            set { this.joinedEventProperty.Value = value; }
        }

        public bool AllowSpeedUp
        {
            get { return this.allowSpeedUpProperty.Value; }
            set { this.allowSpeedUpProperty.Value = value; }
        }

        public bool IncomePromoActive
        {
            get { return this.incomePromoActiveProperty.Value; }
            set { this.incomePromoActiveProperty.Value = value; }
        }

        /// <summary>
        /// True only when no blocking popup is up, the DataManager reports ReadyForSave, and
        /// neither the overview nor the character overview is open.
        /// </summary>
        public bool CanOpenAutoPopup
        {
            get { return !BlockForPopup && MelnoviaMain.Instance.DataManager.ReadyForSave && !ShowOverview && !ShowCharacterOverview; }
        }

        /// <summary>
        /// Assigned only by the game constructor; it stays null for the parameterless one.
        /// </summary>
        public IdleRocketGame Model
        {
            get;
            private set;
        }

        /// <summary>
        /// Does nothing while RocketHUD is null. Otherwise it tells the HUD about the new model,
        /// closes all overview panels, and then lets the selected structure's background object
        /// react to the switch.
        /// </summary>
        private void onSelectionChanged()
        {
            if (RocketHUD != null)
            {
                this.RocketHUD.OnSelectedStructureChanged(SelectedStructureContext.Model);
                HideOverview();
                SelectedStructureContext.BgObjectContext.OnSwitch();
            }
        }

        /// <summary>
        /// Recreates every StructureContext and SlotContext from the model and the structure
        /// definitions. It then decides what occupies the slot after the ordinary ones: an event
        /// structure, an event slot, or a generic placeholder.
        /// </summary>
        private void rebuildStructures()
        {
            // All three times are queried for the announced event. The third uses the announced id
            // with an "Announcement" suffix as its own promo id.
            float eventTimeToStart = MelnoviaMain.Instance.DataManager.GetTimeToPromoStart(Model.SaveData.AnnouncedEvent);
            float eventTimeLeft = MelnoviaMain.Instance.DataManager.GetRemainingPromoTime(Model.SaveData.AnnouncedEvent);
            float announcementTimeLeft = MelnoviaMain.Instance.DataManager.GetRemainingPromoTime(Model.SaveData.AnnouncedEvent + "Announcement");
            bool announcement = false;
            bool preEvent = false;
            bool inEvent = false;

            // The phases are exclusive and checked in this order. Before the start the event is
            // pre-event even if an announcement is still running. Example: timeToStart 0, timeLeft
            // 3600 and announcementLeft 500 give inEvent only.
            if (eventTimeToStart > 0)
            {
                preEvent = true;
            }
            else if (eventTimeLeft > 0)
            {
                inEvent = true;
            }
            else if (announcementTimeLeft > 0)
            {
                announcement = true;
            }

            // Cleared before rebuilding, so Update does not rebuild again next frame unless
            // another trigger changes.
            Model.ForceRebuildSlotDisplay = false;
            // Cleared in place rather than replaced, so views bound to these collections keep the
            // same instances.
            AllStructures.Clear();
            AllSlots.Clear();

            // i is shared by both loops. After the first loop it equals Model.Structures.Count, so
            // placeholders start at the first definition index without a built structure. Whatever
            // value remains becomes the id of the trailing slot.
            bool eventAdded = false;
            int i = 0;

            // Add normal gameplay structures
            for (; i < Model.Structures.Count; i++)
            {
                StructureContext sc = null;
                var structure = Model.Structures[i];

                // Structure i pairs with saved slot i by position. A structure beyond the saved
                // slot count has no slot and goes to the error branch.
                var slot = (Model.SaveData.Slots.Count > i) ? Model.SaveData.Slots[i] : null;
                if (null != slot)
                {
                    // The third argument comes from the structure's own definition, flagging event
                    // structures.
                    sc = new StructureContext(this, structure, structure.GetStructureDefinition().IsEventStructure);

                    // Keeps the selection on the rebuilt context for the same model. Because this
                    // uses the property setter, it also triggers onSelectionChanged.
                    if (SelectedStructureContext != null && SelectedStructureContext.Model == structure)
                    {
                        SelectedStructureContext = sc;
                    }

                    // Only the first event structure gets this handling; any further one falls
                    // into the plain branch.
                    if (!eventAdded && sc.IsEventSlot)
                    {
                        // OnSelectNewStructure is called on the event context only while the model
                        // reports the event running.
                        if (Model.EventRunning)
                        {
                            sc.OnSelectNewStructure();
                        }
                        AllStructures.Add(sc);
                        AllSlots.Add(sc);

                        // Needs a definition for the announced event id; the info context is
                        // titled with its EventTypeId.
                        string eventTitle = Definitions.GetEvent(Model.SaveData.AnnouncedEvent).EventTypeId;
                        EventInformation = new EventInformationContext(this, eventTitle);

                        eventAdded = true;
                    }
                    else
                    {
                        AllStructures.Add(sc);
                        AllSlots.Add(sc);
                    }
                }
                else
                {
                    // A structure without a saved slot is reported and skipped, but i still
                    // advances. Later placeholder ids are therefore unaffected.
                    string sid = (structure != null && structure.GetStructureDefinition() != null ? structure.GetStructureDefinition().StructureId : "unknown");
                    Tracking.TrackException(@"StructureWithoutSlot " + sid);
                    Debug.LogError(@"StructureWithoutSlot: " + i + " " + sid);
                }
            }

            // Create empty slots
            var structs = Definitions.GetStructureDefinitions();
            // Event-structure definitions are skipped, so placeholders are made only for ordinary
            // structures not yet built.
            for (; i < structs.Count; i++)
            {
                var struc = structs[i];
                if (!struc.IsEventStructure)
                {
                    // The last argument is false here and true for the event and generic slots.
                    var slot = new SlotContext(this, struc, i, false);
                    AllSlots.Add(slot);
                }
            }

            // eventHasReward becomes true as soon as one reward's item amount is 0, and the break
            // keeps that result. Example: reward amounts 1, 0, 2 stop at the second with true;
            // amounts 1, 1, 2 leave it false.
            bool eventHasReward = false;
            if (!string.IsNullOrEmpty(Model.SaveData.AnnouncedEvent) && !eventAdded)
            {
                EventDefinition eventDef = Definitions.GetEvent(Model.SaveData.AnnouncedEvent);
                foreach (var r in eventDef.Rewards)
                {
                    eventHasReward = MelnoviaMain.Instance.DataManager.GetItemAmount(r.Value) == 0;
                    if (eventHasReward)
                    {
                        break;
                    }
                }
            }

            // Manage event rocket slot
            if (!eventAdded)
            {
                // A generic placeholder is used when no event is announced, when a reward item
                // still has amount 0, or during the announcement phase before the player has
                // joined.
                if (string.IsNullOrEmpty(Model.SaveData.AnnouncedEvent) || eventHasReward || (announcement && !Model.EventJoined))
                {
                    addGenericSlot(i);
                }
                else if (!string.IsNullOrEmpty(Model.SaveData.AnnouncedEvent) && !eventAdded)
                {
                    // Both the event type and the type definition come from the announced event.
                    string evType = Definitions.GetEvent(Model.SaveData.AnnouncedEvent).EventTypeId;
                    EventTypeDefinition evDef = Definitions.GetEventType(evType);

                    // create context
                    EventInformation = new EventInformationContext(this, evType);
                    EventInformation.Title = evDef.Title;
                    EventInformation.Description = evDef.Description;
                    // Refreshed once with zero elapsed before CanCollect is read below.
                    EventInformation.Update(0f);

                    //initialize event rocket
                    if ((EventInformation.CanCollect && announcement) || preEvent || inEvent)
                    {
                        // The structure definition is looked up by the event's EventTypeId, so
                        // that id must also exist as a structure id.
                        StructureDefinition eventDef = Definitions.GetStructureDefinition(Definitions.GetEvent(Model.SaveData.AnnouncedEvent).EventTypeId);
                        var slot = new SlotContext(this, eventDef, i, true);
                        AllSlots.Add(slot);
                    }
                    else
                    {
                        addGenericSlot(i);
                    }
                }
            }
        }

        /// <summary>
        /// Appends the placeholder for the event position, built from the GenericEvent structure
        /// definition, and flags it as GenericEventSlot. slotId is the index that follows every
        /// other slot.
        /// </summary>
        private void addGenericSlot(int slotId)
        {
            EventTypeDefinition evDef = Definitions.GetEventType("GenericEvent");
            StructureDefinition structDef = Definitions.GetStructureDefinition("GenericEvent");

            var slot = new SlotContext(this, structDef, slotId, true);
            AllSlots.Add(slot);

            // The last element is the slot appended just above.
            AllSlots[AllSlots.Count - 1].GenericEventSlot = true;
        }

        /// <summary>
        /// Returns the DataManager amount for the token. LootToken1 also counts LootTokenTutorial
        /// items: for example, 2 LootToken1 and 1 LootTokenTutorial give 3.
        /// </summary>
        private int getTokenAmount(string tokenName)
        {
            int amount = MelnoviaMain.Instance.DataManager.GetItemAmount(tokenName);

            if (tokenName.Equals("LootToken1"))
            {
                return amount + MelnoviaMain.Instance.DataManager.GetItemAmount("LootTokenTutorial");
            }

            return amount;
        }

        /// <summary>
        /// Per-frame refresh. Back-button input is handled first, and slots are rebuilt if needed
        /// before anything reads AllSlots or the selection. Resources, multipliers, boosts, incomes
        /// and child contexts follow, then event, promo and special-offer state.
        /// </summary>
        public override void Update(float elapsed)
        {
            handleBackButton();

            // A rebuild happens when the structure count changed, the announced event changed, the
            // current event changed while an event is announced, or the model forces it. Example:
            // oldEvent null, CurrentEvent "X" and AnnouncedEvent "X" trigger a rebuild.
            if (AllStructures.Count != Model.Structures.Count
                || Model.SaveData.AnnouncedEvent != oldEventAnnouncement
                || Model.SaveData.CurrentEvent == Model.SaveData.AnnouncedEvent && Model.SaveData.AnnouncedEvent != oldEventAnnouncement
                || !string.IsNullOrEmpty(Model.SaveData.AnnouncedEvent) && oldEvent != Model.SaveData.CurrentEvent
                || Model.ForceRebuildSlotDisplay)
            {
                rebuildStructures();
                // A new structure comes with a new bonus manager, whose achievements the overview
                // must list.
                AchievementOverview = new AchievementOverviewContext(this);
            }
            // Stored after the comparison, so the next frame compares against this frame's values.
            oldEventAnnouncement = Model.SaveData.AnnouncedEvent;
            oldEvent = Model.SaveData.CurrentEvent;

            if (waitForAchievementBonusTicks == 0)
            {
                RocketHUD.UpdateAchievementsInfluenceInfo();
            }

            if (waitForAchievementBonusTicks >= 0)
            {
                waitForAchievementBonusTicks--;
            }

            // Money and Science always use the fixed Money and Science keys. MoneyContext and
            // ScienceContext below follow the selected structure instead.
            Money = Model.SaveData.Resources["Money"];
            Science = Model.SaveData.Resources["Science"];

            Premium = MelnoviaMain.Instance.DataManager.GetItemAmount("Premium");

            // Counts LootToken1 plus tutorial tokens through getTokenAmount.
            CharacterToken = getTokenAmount("LootToken1");
            CharacterTokenAvailable = (CharacterToken > 0);

            VideoBoost.Update(elapsed);
            CrossPromo.Update(elapsed);
            Rating.Update(elapsed);

            MoneyIncomeBoostMultiplier = Model.BonusManager.GetMultiplier(0, 0);
            ScienceIncomeBoostMultiplier = Model.BonusManager.GetMultiplier(1, 0);
            MoneyIncomeAchievementsMultiplier = Model.BonusManager.GetMultiplier(0, 1);
            ScienceIncomeAchievementsMultiplier = Model.BonusManager.GetMultiplier(1, 1);
            PremiumMultiplier = MelnoviaMain.Instance.DataManager.GetItemAmount("PremiumMultiplier");

            // Throttles the boost-time strings to one refresh every half second of elapsed time.
            updateTimer -= elapsed;

            if (updateTimer < 0f)
            {
                // With an ordinary structure selected, the money and science boost times are
                // shown. With an event structure selected, the event boost time fills both the
                // Money and Event strings and Science is cleared.
                if (!SelectedStructureContext.Model.GetStructureDefinition().IsEventStructure)
                {
                    var money = MelnoviaMain.Instance.DataManager.GetItemAmount("MoneyBoostEffect");
                    var science = MelnoviaMain.Instance.DataManager.GetItemAmount("ScienceBoostEffect");

                    // A positive amount is formatted with hours; zero or less gives null.
                    MoneyBoostRemaining = (money > 0) ? LocaHelper.AsTimeString(money, hour: true) : null;
                    ScienceBoostRemaining = (science > 0) ? LocaHelper.AsTimeString(science, hour: true) : null;
                    EventBoostRemaining = null;
                }
                else
                {
                    var remaining = MelnoviaMain.Instance.DataManager.GetItemAmount("EventCurrencyBoostEffect");

                    ScienceBoostRemaining = null;
                    var value = (remaining > 0) ? LocaHelper.AsTimeString(remaining, hour: true) : null;
                    MoneyBoostRemaining = value;
                    EventBoostRemaining = value;
                }

                updateTimer = .5f;
            }

            // The displayed resources follow the selected structure's first and second resource.
            // An id missing from SaveData.Resources leaves the context unchanged. A "None" id
            // updates the amount and name but keeps the previous icon.
            string id = SelectedStructureContext.Model.GetResource1();
            if (Model.SaveData.Resources.ContainsKey(id))
            {
                MoneyContext.Amount = Model.SaveData.Resources[id];
                MoneyContext.Name = id;
                if (!id.Equals("None"))
                {
                    MoneyContext.Icon = Definitions.GetResourceDefinition(id).Icon;
                }
            }
            id = SelectedStructureContext.Model.GetResource2();
            if (Model.SaveData.Resources.ContainsKey(id))
            {
                ScienceContext.Amount = Model.SaveData.Resources[id];
                ScienceContext.Name = id;
                if (!id.Equals("None"))
                {
                    ScienceContext.Icon = Definitions.GetResourceDefinition(id).Icon;
                }
            }

            // While the wheel of fortune is displayed, the premium amount on screen is not
            // refreshed. UpdatePremium pushes it explicitly.
            if (!WheelOfFortuneDisplayed)
            {
                PremiumContext.Amount = Premium;
            }

            bool moneyStructureExists = false;
            bool scienceStructureExists = false;
            
            // Reset every frame and summed again from the slots below.
            BaseMoneyIncomeSum = 0;
            BaseScienceIncomeSum = 0;

            for (int i = 0; i < AllSlots.Count; i++)
            {
                // A slot is updated as active when it is the selection or the overview is open,
                // and no character overview, item shop or options panel covers it. The selection
                // check compares references.
                AllSlots[i].Update(elapsed, (SelectedStructureContext == AllSlots[i] || ShowOverview) && !ShowCharacterOverview && !ItemShopDisplayed && !ShowOptions);

                #region base income calculation
                // Only built structures count toward base income; empty and event placeholders are
                // skipped.
                if (AllSlots[i] is StructureContext)
                {
                    StructureContext struc = AllSlots[i] as StructureContext;

                    string resource = struc.Model.CurrentDestinationDefinition.IncomeType;
                    // A structure counts as active when it autostarts, is busy, or was started
                    // manually.
                    bool isActive = struc.Model.IsAutostart || struc.Model.IsBusy || struc.Model.ManualStart;

                    if (resource.Equals("Money") && isActive)
                    {
                        // Records that at least one active structure exists for the income type.
                        // The totals below are forced to 0 when none does.
                        if (!moneyStructureExists)
                        {
                            moneyStructureExists = true;
                        }

                        BaseMoneyIncomeSum += struc.BaseIncome;
                    }
                    else if (resource.Equals("Science") && isActive)
                    {
                        if (!scienceStructureExists)
                        {
                            scienceStructureExists = true;
                        }

                        BaseScienceIncomeSum += struc.BaseIncome;
                    }
                }
                #endregion
            }

            // With an event structure selected, income comes from that structure alone. Its Income
            // times CurrentSpeedMultiplier goes to whichever displayed resource matches the
            // destination's income type. Example: Income 10 and speed 2 give 20, and the other
            // rate is 0.
            if (SelectedStructureContext.Model.GetStructureDefinition().IsEventStructure)
            {
                if (SelectedStructureContext.Model.IsBusy || SelectedStructureContext.Model.IsAutostart ||
                    SelectedStructureContext.Model.ManualStart)
                {
                    double totalTime = SelectedStructureContext.Model.CalculateTotalTime();
                    
                    if (SelectedStructureContext.Model.CurrentDestinationDefinition.IncomeType.Equals(SelectedStructureContext.Model.GetResource1()))
                    {
                        MoneyIncome = SelectedStructureContext.Income * SelectedStructureContext.Model.CurrentSpeedMultiplier;
                    }
                    else
                    {
                        MoneyIncome = 0;
                    }

                    if (SelectedStructureContext.Model.CurrentDestinationDefinition.IncomeType.Equals(SelectedStructureContext.Model.GetResource2()))
                    {
                        ScienceIncome = SelectedStructureContext.Income * SelectedStructureContext.Model.CurrentSpeedMultiplier;
                    }
                    else
                    {
                        ScienceIncome = 0;
                    }
                }
                else
                {
                    MoneyIncome = 0;
                    ScienceIncome = 0;
                }
                // The event button is shown only while an event structure is selected.
                EventButtonDisplayed = true;
            }
            else
            {
                EventButtonDisplayed = false;
                // The game-wide money rate is TotalMoneyPerSecond times the money bonus
                // multiplier. Example: 50 per second times 1.5 shows 75, but 0 if no money
                // structure is active.
                MoneyIncome = Model.TotalMoneyPerSecond * Model.BonusManager.GetMultiplier(0);

                if (!moneyStructureExists)
                {
                    MoneyIncome = 0;
                }

                ScienceIncome = Model.TotalSciencePerSecond * Model.BonusManager.GetMultiplier(1);

                if (!scienceStructureExists)
                {
                    ScienceIncome = 0;
                }
            }

            // Child contexts are updated after the income values are set. The shop, character
            // overview and structure unlock are updated only while displayed.
            RocketHUD.Update(elapsed);
            TutorialContext.Update(elapsed);
            OfflineContext.Update(elapsed);
            Options.Update(elapsed);
            InfoPopup.Update(elapsed);
            AchievementOverview.Update(elapsed);
            // Re-evaluated every frame, whether or not the shop is open.
            SpecialOfferAvailable = ItemShop.CheckForSpecialOffer();

            if (ItemShopDisplayed)
            {
                ItemShop.Update(elapsed);
            }

            if (ShowCharacterOverview)
            {
                CharacterOverview.Update(elapsed);
            }

            // The offline progress popup opens once the model has offline progress and it is not
            // already showing.
            if (!ShowOfflineProgress && Model.CurrentOfflineProgress != null)
            {
                openOfflineProgress();
            }

            if (StructureUnlockDisplayed)
            {
                StructureUnlock.Update(elapsed);
            }

            // SyncForceTimer is formatted only while a sync is required and is emptied otherwise.
            DisplaySyncForceTimer = MelnoviaMain.Instance.DataManager.SyncRequired;
            if (DisplaySyncForceTimer)
            {
                SyncForceTimer = LocaHelper.AsTimeString((float)MelnoviaMain.Instance.DataManager.SecondsToForcedSync);
            }
            else
            {
                SyncForceTimer = string.Empty;
            }

            // Update the prestige controller.
            this.PrestigeContext.Update(elapsed);
            WheelOfFortune.Update(elapsed);

            // The phase flags are copied every frame whenever an info context exists, even if it
            // is hidden.
            if (EventInformation != null)
            {
                EventInformation.PreEvent = Model.EventAnnounced;
                EventInformation.InEvent = Model.EventRunning;
                EventInformation.PostEvent = Model.EventOver;
            }

            //refresh Event Info
            if (EventInformationDisplayed || EventTeaserDisplayed)
            {
                EventInformation.Update(elapsed);

                // The last slot must be an event slot with an income icon while the player has not
                // joined. In that case, having 0 items of the first event destination's id marks
                // the event as joined.
                if (AllSlots[AllSlots.Count - 1].IsEventSlot && !Model.EventJoined && AllSlots[AllSlots.Count - 1].IncomeIcon != null)
                {
                    var tickets = MelnoviaMain.Instance.DataManager.GetItemAmount(Definitions.GetEventDestinationDefinitions(Model.SaveData.AnnouncedEvent)[0].DestinationId);
                    if (tickets == 0)
                    {
                        Model.EventJoined = true;
                    }
                }

                // Mirrors the model's joined state into both this context and the event info
                // context.
                JoinedEvent = EventInformation.JoinedEvent = Model.EventJoined;
            }

            // The IAP box prices are refreshed every frame while a premium sale is available.
            if (ItemShop.PremiumSaleAvailable)
            {
                IapBox.UpdatePrices();
            }

            // When the current event has at most one second left while an event structure is
            // selected, the selection moves away from it and EventReset is cleared.
            if (MelnoviaMain.Instance.DataManager.GetRemainingPromoTime(Model.SaveData.CurrentEvent) <= 1 && SelectedStructureContext.Model.GetStructureDefinition().IsEventStructure)
            {
                AllStructures[0].OnSelectNewStructure();           // select the first rocket
                Model.EventReset = false;
            }

            //premium income-Multiplier
            if (!string.IsNullOrEmpty(MelnoviaMain.Instance.DataManager.GetCurrentPromo("IsIncomePromo")))
            {
                PremiumMultiplier += 1;
                if (PremiumMultiplier < 11)
                {
                    IncomePromoActive = true;
                }
                else
                {
                    IncomePromoActive = false;
                }
            }
            else
            {
                IncomePromoActive = false;
            }
        }

        /// <summary>
        /// Force-closes every popup but restores the info popup's visibility, then shows offline
        /// progress. BlockForPopup is set directly instead of being recomputed. Forced closing also
        /// dismisses the post-tutorial step and the tier-upgrade popup.
        /// </summary>
        private void openOfflineProgress()
        {
            bool info = this.InfoPopup.ShowInfoPopup;
            CloseAllPopups(true);
            this.InfoPopup.ShowInfoPopup = info;
            ShowOfflineProgress = BlockForPopup = true;
        }

        /// <summary>
        /// Opens or closes the shop at the Top target and records the click.
        /// </summary>
        public void OnPromoClicked()
        {
            ToggleItemShop("Top");

            Tracking.TrackEvent("PromoButtonClicked");
        }

        /// <summary>
        /// Pushes Premium into PremiumContext even while the wheel is displayed, which Update
        /// skips.
        /// </summary>
        public void UpdatePremium()
        {
            this.PremiumContext.Amount = Premium;
        }


        #region popup management

        /// <summary>
        /// Reuses an existing popup context through Replace instead of creating a new one, then
        /// marks it displayed and recomputes blocking.
        /// </summary>
        public void ShowGenericPopup(string title, string text, string information = "")
        {
            if (GenericPopup == null)
            {
                GenericPopup = new GenericPopupContext(this, title, text, information);
            }
            else
            {
                GenericPopup.Replace(title, text, information);
            }
            GenericPopupDisplayed = true;
            updateBlockForPopup();
        }

        /// <summary>
        /// A null target is treated as Top. The shop toggles after all other panels close.
        /// ScrollToTarget is set even when the toggle closes the shop.
        /// </summary>
        public void ToggleItemShop(string target = "Top")
        {
            if (target == null)
            {
                target = "Top";
            }

            ShowOverview = false;
            MenuDisplayed = false;
            ShowOptions = false;
            AchievementOverviewDisplayed = false;
            ShowCharacterOverview = false;

            ItemShopDisplayed = !ItemShopDisplayed;

            if (ItemShopDisplayed)
            {
                ItemShop.DisplayShop(target);
            }

            ItemShop.ScrollToTarget = target;
        }

        /// <summary>
        /// Closes the same panels as ToggleItemShop, but when opening shows the inventory instead
        /// and leaves ScrollToTarget unchanged.
        /// </summary>
        public void ToggleInventory()
        {
            ShowOverview = false;
            MenuDisplayed = false;
            ShowOptions = false;
            AchievementOverviewDisplayed = false;
            ShowCharacterOverview = false;

            ItemShopDisplayed = !ItemShopDisplayed;
            if (ItemShopDisplayed)
            {
                ItemShop.DisplayInventory();
                Tracking.TrackEvent("InventoryOpened");
            }
        }

        /// <summary>
        /// Closes the character overview and shop first. If another panel is open while the
        /// overview is closed, a press closes everything instead of opening the overview. Example:
        /// with options open, the first press closes them and the second opens the overview.
        /// </summary>
        public void ToggleOverview()
        {
            ShowCharacterOverview = false;
            ItemShopDisplayed = false;

            if ((ShowOptions || AchievementOverviewDisplayed || MenuDisplayed) && !ShowOverview)
            {
                ShowOverview = MenuDisplayed = AchievementOverviewDisplayed = ShowOptions = false;
            }
            else
            {
                ShowOverview = !ShowOverview;
            }
        }

        /// <summary>
        /// Always opens the menu despite the name, and closes every other panel.
        /// </summary>
        public void ToggleMenu()
        {
            MenuDisplayed = true;

            ShowCharacterOverview = ShowOptions = ShowOverview = AchievementOverviewDisplayed = ItemShopDisplayed = false;
        }

        /// <summary>
        /// Opens the overview exclusively; the same pattern is used by OpenOptions and
        /// OpenAchievements.
        /// </summary>
        public void OpenOverview()
        {
            ShowOverview = true;

            ShowCharacterOverview = ShowOptions = AchievementOverviewDisplayed = MenuDisplayed = ItemShopDisplayed = false;
        }

        public void OpenOptions()
        {
            ShowOptions = true;

            ShowCharacterOverview = AchievementOverviewDisplayed = MenuDisplayed = ShowOverview = ItemShopDisplayed = false;
        }


        /// <summary>
        /// The child context is toggled first. This flag flips independently, and ShowOverview is
        /// left as it was.
        /// </summary>
        public void ToggleCharacterOverview()
        {
            CharacterOverview.ToggleCharacterOverview();

            AchievementOverviewDisplayed = MenuDisplayed = ShowOptions = ItemShopDisplayed = false;
            ShowCharacterOverview = !ShowCharacterOverview;
        }

        public void TogglePurchaseConfirmation()
        {
            PurchaseConfirmationDisplayed = !PurchaseConfirmationDisplayed;
        }

        /// <summary>
        /// Toggles the display of the prestige screen.
        /// </summary>
        public void TogglePrestigeDisplayed()
        {
            this.PrestigeDisplayed = !PrestigeDisplayed;
            updateBlockForPopup();
        }

        /// <summary>
        /// Toggles the display of the wheel of fortune.
        /// </summary>
        public void ToggleWheelOfFortune()
        {
            this.WheelOfFortuneDisplayed = !WheelOfFortuneDisplayed;
            updateBlockForPopup();
            if (WheelOfFortuneDisplayed)
            {
                Tracking.TrackEvent("WheelOpened");
            }
        }

        /// <summary>
        /// A new confirmation context replaces the previous one each call; visibility is changed
        /// separately by TogglePurchaseConfirmation.
        /// </summary>
        public void FillPurchaseConfirmation(TransactionDefinition def, double bonusValue = 0.0)
        {
            PurchaseConfirmation = new PurchaseConfirmationContext(def, this, bonusValue);
        }

        public void ToggleCharacterUnlock()
        {
            CharacterUnlocked = !CharacterUnlocked;
        }

        /// <summary>
        /// forceClear drops the context and hides both views. Otherwise the phase flags are
        /// refreshed first. The teaser toggles in the pure pre-event phase and the full info
        /// toggles in any other phase. With a null context and no forceClear, only blocking is
        /// recomputed.
        /// </summary>
        public void ToggleEventInformationDisplay(bool forceClear = false)
        {
            if (forceClear)
            {
                EventInformation = null;
                EventTeaserDisplayed = EventInformationDisplayed = false;
            }
            else if (EventInformation != null)
            {
                EventInformation.PreEvent = Model.EventAnnounced;
                EventInformation.InEvent = Model.EventRunning;
                EventInformation.PostEvent = Model.EventOver;
                EventInformation.Update(0);

                if (EventInformation.PreEvent && !EventInformation.InEvent && !EventInformation.PostEvent)
                {
                    EventInformationDisplayed = false;
                    EventTeaserDisplayed = !EventTeaserDisplayed;
                }
                else
                {
                    EventTeaserDisplayed = false;
                    EventInformationDisplayed = !EventInformationDisplayed;
                }
            }

            updateBlockForPopup();
        }

        /// <summary>
        /// Blocking is recomputed before the context is built. Opening always creates a new unlock
        /// context, and closing leaves the last one in place.
        /// </summary>
        public void ToggleStructureUnlock(Structure structure, SlotContext slotContext, bool buyOptionDisplayed = true)
        {
            this.StructureUnlockDisplayed = !StructureUnlockDisplayed;
            updateBlockForPopup();
            if (StructureUnlockDisplayed)
            {
                this.StructureUnlock = new StructureUnlockContext(structure, slotContext, this, buyOptionDisplayed);
            }
        }

        /// <summary>
        /// The display flag flips regardless of the context passed. Toggling the same context twice
        /// shows and then hides it. A null context keeps the previous position.
        /// </summary>
        public void ToggleSkillTooltip(SkillContext context)
        {
            SkillTooltip = context;
            if (context != null)
            {
                SkillTooltipPosition = new Vector3(context.Position.x, context.Position.y + 20f);
            }

            SkillToolTipDisplayed = !SkillToolTipDisplayed;
        }

        public void ToggleItemTooltip(ItemShopItemContext context)
        {
            ItemTooltip = context;
            if (context != null)
            {
                ItemTooltipPosition = new Vector3(context.Position.x, context.Position.y + 20f);
            }

            ItemToolTipDisplayed = !ItemToolTipDisplayed;
        }

        /// <summary>
        /// Returns whether any of the six panels was open before closing them all. The back button
        /// uses the result to decide whether a press was used up.
        /// </summary>
        public bool HideOverview()
        {
            bool val = ItemShopDisplayed
                || MenuDisplayed
                || AchievementOverviewDisplayed
                || ShowOverview
                || ShowOptions
                || ShowCharacterOverview;

            ShowCharacterOverview = ShowOptions = ShowOverview = AchievementOverviewDisplayed = MenuDisplayed = ItemShopDisplayed = false;

            return val;
        }

        /// <summary>
        /// Closing resets the tracking referrer; opening builds a fresh box for the given type and
        /// amount and loads its prices.
        /// </summary>
        public void ToggleIapShop(string type = "Premium", int amount = 0)
        {
            IapBoxDisplayed = !IapBoxDisplayed;
            if (!IapBoxDisplayed)
            {
                Tracking.SetNewReferrer(null);
            }
            else
            {
                IapBox = new IAPBoxContext(type, amount, this);
                IapBox.UpdatePrices();
            }
        }

        /// <summary>
        /// Like ToggleIapShop but takes a needed double, does not load prices on opening, and does
        /// not reset the referrer on closing.
        /// </summary>
        public void ToggleIapShopContext(string type = "Premium", double needed = 0.0)
        {
            IapBoxDisplayed = !IapBoxDisplayed;
            if (IapBoxDisplayed)
            {
                IapBox = new IAPBoxContext(type, needed, this);
            }
        }


        public void OpenAchievements()
        {
            AchievementOverviewDisplayed = true;

            ShowCharacterOverview = ShowOptions = MenuDisplayed = ShowOverview = ItemShopDisplayed = false;
        }

        /// <summary>
        /// Both openers set their flag and recompute blocking. closeTopPopup clears these flags
        /// again.
        /// </summary>
        public void OpenHardReset()
        {
            HardResetDisplayed = true;
            updateBlockForPopup();
        }

        public void OpenRollFailPopup()
        {
            RollFailDisplayed = true;
            updateBlockForPopup();
        }

        /// <summary>
        /// Goes through the SelectedStructureContext setter, so panels close and the HUD is
        /// notified.
        /// </summary>
        public void SelectRocket(StructureContext context)
        {
            SelectedStructureContext = context;
        }

        #endregion

        #region input handling

        /// <summary>
        /// The first Escape press closes any open panel. If none is open, the top blocking popup is
        /// force-closed, but only while no sync is required. Otherwise a press inside the quit
        /// window quits, and any other press arms the window.
        /// </summary>
        private void handleBackButton()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                bool hadContent = HideOverview();

                if (!hadContent)
                {
                    // While a sync is required, a blocking popup does not stop the quit handling
                    // below.
                    if (BlockForPopup && !Melnovia.MelnoviaMain.Instance.DataManager.SyncRequired)
                    {
                        closeTopPopup(force: true);
                    }
                    else if (WaitForQuit)
                    {
                        GC.Collect();

                        // In the editor the quit is only logged.
                        if (Application.isEditor)
                        {
                            Debug.Log(@"QUIT!");
                        }
                        else
                        {
                            Application.Quit();
                        }
                    }
                    else
                    {
                        WaitForQuit = true;
                        waitForQuitTime = WAIT_FOR_QUIT_TIME;
                    }
                }
            }

            // Counts the window down frame by frame. Example: a press sets 3 seconds, and once the
            // countdown reaches 0 or less the next frame clears WaitForQuit.
            if (waitForQuitTime > 0f)
            {
                waitForQuitTime -= Time.deltaTime;
            }
            else if (WaitForQuit)
            {
                WaitForQuit = false;
            }
        }

        #endregion

        #region popups

        /// <summary>
        /// OpenPopup and ClosePopup both only recompute BlockForPopup. Callers set their popup's
        /// own flag before calling.
        /// </summary>
        public void OpenPopup()
        {
            updateBlockForPopup();
        }

        public void ClosePopup()
        {
            updateBlockForPopup();
        }

        /// <summary>
        /// ORs every modal popup flag. The item shop, menu, overview, options and achievement
        /// panels are not part of it. The map is tested for null before its destination selection
        /// is read.
        /// </summary>
        private void updateBlockForPopup()
        {
            bool val = ShowOfflineProgress
                || VideoBoost.ShowVideoBoostPopup
                || CrossPromo.ShowCrossPromoPopup
                || Rating.ShowRatingPopup
                || RocketHUD.TierUpgradePopupDisplayed
                || Options.ShowPrivacyPolicy
                || InfoPopup.ShowInfoPopup
                || TutorialContext.ShowPostTutorialStep
                || RocketHUD.CrewSelectionDisplayed
                || StructureUnlockDisplayed
                || EventInformationDisplayed
                || EventTeaserDisplayed
                || HardResetDisplayed
                || CloudSaveResultDisplayed
                || PrestigeDisplayed
                || WheelOfFortuneDisplayed
                || RollFailDisplayed
                || GenericPopupDisplayed
                || RocketHUD.Map != null && RocketHUD.Map.ShowDestinationSelection;

            BlockForPopup = val;
        }

        /// <summary>
        /// Closes at most one popup, in this fixed priority order, and returns whether one was
        /// closed. The post-tutorial step, tier upgrade and offline progress close only when force
        /// is set. ItemShopDisplayed is closed here although it does not count toward blocking.
        /// </summary>
        private bool closeTopPopup(bool force = false)
        {
            if (InfoPopup.ShowInfoPopup)
            {
                // While a sync is required the info popup cannot close, and false is returned
                // without trying the popups below. That also ends CloseAllPopups.
                if (MelnoviaMain.Instance.DataManager.SyncRequired)
                {
                    return false;
                }

                InfoPopup.ShowInfoPopup = false;
                updateBlockForPopup();
                return true;
            }

            if (RocketHUD.Map != null && RocketHUD.Map.ShowDestinationSelection)
            {
                RocketHUD.Map.ShowDestinationSelection = false;
                updateBlockForPopup();
                return true;
            }

            if (VideoBoost.ShowVideoBoostPopup)
            {
                VideoBoost.ShowVideoBoostPopup = false;
                updateBlockForPopup();
                return true;
            }

            if (CrossPromo.ShowCrossPromoPopup)
            {
                CrossPromo.ShowCrossPromoPopup = false;
                updateBlockForPopup();
                return true;
            }

            if (Rating.ShowRatingPopup)
            {
                Rating.ShowRatingPopup = false;
                updateBlockForPopup();
                return true;
            }

            if (Options.ShowPrivacyPolicy)
            {
                Options.ShowPrivacyPolicy = false;
                updateBlockForPopup();
                return true;
            }

            if (TutorialContext.ShowPostTutorialStep && force)
            {
                TutorialContext.ShowPostTutorialStep = false;
                updateBlockForPopup();
                return true;
            }

            if (RocketHUD.TierUpgradePopupDisplayed && force)
            {
                RocketHUD.HideTierUpgrade();
                updateBlockForPopup();
                return true;
            }

            if (RocketHUD.CrewSelectionDisplayed)
            {
                RocketHUD.HideCrewSelection();
                updateBlockForPopup();
                return true;
            }

            if (ShowOfflineProgress && force)
            {
                // Offline progress is closed through OfflineContext.OnSimple rather than by
                // clearing the flag here.
                OfflineContext.OnSimple();
                updateBlockForPopup();
                return true;
            }

            if (ItemShopDisplayed)
            {
                ItemShopDisplayed = false;
                updateBlockForPopup();
                return true;
            }

            if (EventInformationDisplayed)
            {
                EventInformationDisplayed = false;
                updateBlockForPopup();
                return true;
            }

            if (EventTeaserDisplayed)
            {
                EventTeaserDisplayed = false;
                updateBlockForPopup();
                return true;
            }

            if (StructureUnlockDisplayed)
            {
                StructureUnlockDisplayed = false;
                updateBlockForPopup();
                return true;
            }

            if (HardResetDisplayed)
            {
                HardResetDisplayed = false;
                updateBlockForPopup();
                return true;
            }

            if (CloudSaveResultDisplayed)
            {
                CloudSaveResultDisplayed = false;
                updateBlockForPopup();
                return true;
            }

            if (PrestigeDisplayed)
            {
                this.PrestigeDisplayed = false;
                updateBlockForPopup();
                return true;
            }

            if (WheelOfFortuneDisplayed)
            {
                this.WheelOfFortuneDisplayed = false;
                updateBlockForPopup();
                return true;
            }

            if (RollFailDisplayed)
            {
                this.RollFailDisplayed = false;
                updateBlockForPopup();
                return true;
            }

            if (GenericPopupDisplayed)
            {
                this.GenericPopupDisplayed = false;
                updateBlockForPopup();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Loops until closeTopPopup closes nothing, so popups close one per pass in its priority
        /// order.
        /// </summary>
        public void CloseAllPopups(bool force = false)
        {
            bool didClose;

            do
            {
                didClose = closeTopPopup(force);
            }
            while (didClose);
        }

        /// <summary>
        /// Hides offline progress without going through OfflineContext.
        /// </summary>
        public void CloseOfflinePopup()
        {
            ShowOfflineProgress = false;
            updateBlockForPopup();
        }

        #endregion

        #region UI commands

        /// <summary>
        /// Forces a new user on the platform manager, then closes popups without force, so
        /// force-only popups stay open.
        /// </summary>
        public void HardReset()
        {
            Melnovia.MelnoviaMain.Instance.PlatformManager.ForceNewUser(string.Empty, string.Empty);
            CloseAllPopups();
        }

        /// <summary>
        /// Returns false and shows the cloud-sync info popup when cloud save is used and unbiased
        /// time has failed. Otherwise it returns true, including whenever cloud save is off.
        /// </summary>
        public bool ValidateInternet()
        {
            if (MelnoviaMain.Instance.DataManager.UseCloudSave && UnbiasedTimeManager.UnbiasedTime.Instance.failed)
            {
                Melnovia.MelnoviaMain.Instance.ShowInfoPopup(InfoTypes.CLOUD_SYNC_REQUIRED);
                return false;
            }

            return true;
        }

        #endregion

        #region notifications

        /// <summary>
        /// Schedules mission reminders starting at the given notification id and returns the next
        /// unused id.
        /// </summary>
        private int scheduleMissionNotifications(int notificationId)
        {
            const string missionId = @"Mission1";

            // A Mission1 availability reminder is scheduled only when MissionTutorial and Mission1
            // both have amount 0.
            bool tutorialCompleted = MelnoviaMain.Instance.DataManager.GetItemAmount("MissionTutorial") == 0;
            if (tutorialCompleted && MelnoviaMain.Instance.DataManager.GetItemAmount(missionId) == 0)
            {
                string title = LeanLocalization.GetTranslationText(@"MissionBecameAvailableNotificationTitle");
                string message = LeanLocalization.GetTranslationText(@"MissionBecameAvailableNotificationText");

                double secondsToMission = MelnoviaMain.Instance.DataManager.GetTimeToNextChange(missionId);

                // TimeSpan(hours, minutes, seconds) carries seconds above 59 into minutes and
                // hours, and the cast truncates the fraction. Example: 90.7 seconds to the mission
                // gives 1 min 30 s, 24 h 1 min 30 s and 120 h 1 min 30 s.
                NotificationManager.SendWithAppIcon(notificationId++, new TimeSpan(0, 0, (int)secondsToMission), title, message, Color.black, NotificationIcon.Event);
                NotificationManager.SendWithAppIcon(notificationId++, new TimeSpan(24, 0, (int)secondsToMission), title, message, Color.black, NotificationIcon.Event);
                NotificationManager.SendWithAppIcon(notificationId++, new TimeSpan(120, 0, (int)secondsToMission), title, message, Color.black, NotificationIcon.Event);
            }

            // Only the first saved slot with a mission available gets its three reminders, at 6,
            // 24 and 120 hours; the break skips the rest.
            for (int i = 0; i < Model.SaveData.Slots.Count; i++)
            {
                var slot = Model.SaveData.Slots[i];
                if (slot.MissionAvailable)
                {
                    string title = LeanLocalization.GetTranslationText(@"MissionStillAvailableNotificationTitle");
                    string format = LeanLocalization.GetTranslationText(@"MissionStillAvailableNotificationFormat");
                    // The format is filled with the translated structure id of that slot.
                    string message = string.Format(format, LeanLocalization.GetTranslationText(slot.StructureId));

                    NotificationManager.SendWithAppIcon(notificationId++, new TimeSpan(6, 0, 0), title, message, Color.black, NotificationIcon.Event);
                    NotificationManager.SendWithAppIcon(notificationId++, new TimeSpan(24, 0, 0), title, message, Color.black, NotificationIcon.Event);
                    NotificationManager.SendWithAppIcon(notificationId++, new TimeSpan(120, 0, 0), title, message, Color.black, NotificationIcon.Event);

                    break;
                }
            }

            // Example: when both blocks fire from id 0, ids 0 to 5 are used and 6 is returned.
            return notificationId;
        }

        /// <summary>
        /// All pending notifications are cancelled on both suspend and resume, and new ones are
        /// scheduled only on suspend.
        /// </summary>
        public override void OnSuspend(bool suspend)
        {
            NotificationManager.CancelAll();

            if (suspend)
            {
                int notificationId = 0;

                string titleKey = Constants.Instance.GetRemoteString(@"DefaultNotificationTitle");
                string messageKey = Constants.Instance.GetRemoteString(@"DefaultNotificationText");
                // A missing translation falls back to the remote key itself.
                string title = LeanLocalization.GetTranslationText(titleKey) ?? titleKey;
                string message = LeanLocalization.GetTranslationText(messageKey) ?? messageKey;

                // When the RocketMoney03 item amount is 0 or less, mission and wheel reminders are
                // scheduled. Otherwise tutorial reminders go out, and their title and message
                // replace the defaults used by the notifications further down.
                if (MelnoviaMain.Instance.DataManager.GetItemAmount(@"RocketMoney03") <= 0)
                {
                    notificationId = scheduleMissionNotifications(notificationId);

                    // Wheel reminders are controlled by a remote constant that defaults to true.
                    if (Constants.Instance.GetRemoteBool(@"WheelNotifications", true, false))
                    {
                        string wheelTitle = LeanLocalization.GetTranslationText("WheelNotificationTitle");
                        string wheelMessage = LeanLocalization.GetTranslationText("WheelNotificationText");

                        double secondsToWheel = MelnoviaMain.Instance.DataManager.GetTimeToNextChange("WheelWillChange");

                        NotificationManager.SendWithAppIcon(notificationId++, new TimeSpan(0, 0, (int)secondsToWheel), wheelTitle, wheelMessage, Color.black, NotificationIcon.Bell);
                        // The four-argument TimeSpan takes days first, so these fire one and three
                        // days after the wheel change.
                        NotificationManager.SendWithAppIcon(notificationId++, new TimeSpan(1, 0, 0, (int)secondsToWheel), wheelTitle, wheelMessage, Color.black, NotificationIcon.Bell);
                        NotificationManager.SendWithAppIcon(notificationId++, new TimeSpan(3, 0, 0, (int)secondsToWheel), wheelTitle, wheelMessage, Color.black, NotificationIcon.Bell);
                    }
                }
                else
                {
                    title = LeanLocalization.GetTranslationText("TutorialNotificationTitle");
                    message = LeanLocalization.GetTranslationText("TutorialNotification");

                    // The three-argument TimeSpan is hours, so these fire after 1 and 24 hours.
                    NotificationManager.SendWithAppIcon(notificationId++, new TimeSpan(1, 0, 0), title, message, Color.black, NotificationIcon.Message);
                    NotificationManager.SendWithAppIcon(notificationId++, new TimeSpan(24, 0, 0), title, message, Color.black, NotificationIcon.Message);
                }

                // If the next tier upgrade is more than 30 seconds away, a star notification fires
                // at that time rounded up. Example: 45.2 seconds gives 46. Otherwise the default
                // message fires after 8 hours.
                double secondsToTierUpgrade = Model.NextTierUpgradeCompleted(true);
                if (secondsToTierUpgrade > 30.0)
                {
                    string tierTitle = LeanLocalization.GetTranslationText("TierUnlockedNotificationTitle");
                    string tierMessage = LeanLocalization.GetTranslationText("TierUnlockedNotification");
                    int tierSeconds = (int)Math.Ceiling(secondsToTierUpgrade);

                    NotificationManager.SendWithAppIcon(notificationId++, new TimeSpan(0, 0, tierSeconds), tierTitle, tierMessage, Color.black, NotificationIcon.Star);
                }
                else
                {
                    NotificationManager.SendWithAppIcon(notificationId++, new TimeSpan(8, 0, 0), title, message, Color.black, NotificationIcon.Message);
                }
                // Two clock reminders with the current title and message fire after 3 and 7 days
                // in every suspend.
                NotificationManager.SendWithAppIcon(notificationId++, new TimeSpan(3, 0, 0, 0), title, message, Color.black, NotificationIcon.Clock);
                NotificationManager.SendWithAppIcon(notificationId++, new TimeSpan(7, 0, 0, 0), title, message, Color.black, NotificationIcon.Clock);
            }
        }
        #endregion
    }
}
