/*
 * Holds the data-bound display state of one equipped structure component: level, tier, upgrade
 * cost, stored resources, tier lock timer and premium price. The constructor reads the component
 * definition and the first price from the game. Each Update call refreshes the lock through
 * checkIfLocked, reprices through GetUpgradeCost, compares the cost against saved resources to set
 * CanUpgrade, and derives IapPrice from the shortfall. OnUpgrade applies either a level upgrade or
 * a tier upgrade. OnIapUpgrade first runs a premium conversion transaction, then calls Update(0)
 * and OnUpgrade(true), so the upgrade uses the repriced state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melnovia;
using Slash.Unity.DataBind.Core.Data;
using UnityEngine;

namespace IdleRocket
{
  /// <summary>
  /// The model for a single upgradable component.
  /// </summary>
  public class RocketUpgradeableComponentContext : UpdatedContext
  {
    /// <summary>
    /// Countdown start for the info overlay: OnShowInfoMode sets timeToHideInfoMode to this, and
    /// Update subtracts its elapsed argument until ShowInfoMode is cleared.
    /// </summary>
    private const float INFO_MODE_HIDE_TIME = 5;

    /// <summary>
    /// Its integer value is the level count passed to CalcUpgradePrice and the cap for
    /// LevelsToUpgrade; the constructor starts it at Single.
    /// </summary>
    public BuyModeContext.BuyMode BuyMode;

    /// <summary>
    /// Save record of the component; upgrades replace it with what game.UpgradeRocketPart returns,
    /// and an immediate evolve edits its Level and Tier in place.
    /// </summary>
    public IdleRocketSave.StructureComponent EquippedComponent;

    public ComponentDefinition ComponentDefinition;

    /// <summary>
    /// Remaining lock seconds copied from the slot's locked entry by checkIfLocked, or -1 when
    /// unlocked; the skip button and unlock video need more than 10.
    /// </summary>
    private double lockedTimer;

    /// <summary>
    /// Total lock length, the divisor for LockedTimerPercent; -1 when unlocked.
    /// </summary>
    private double lockedTimerMax;

    private Structure structureModel;

    private IdleRocketGame game;

    private UnlockVideoReward videoReward;

    private StructureHUDContext parentContext;

    private string type;

    private float timeToHideInfoMode;

    /// <summary>
    /// Ensures Flashed pulses once each time the slider percent reaches zero; cleared again once
    /// the percent rises above zero.
    /// </summary>
    private bool justFlashed;

    /// <summary>
    /// Read once from DataManager.UseCloudSave at construction; IapPanelDisplayed can only become
    /// true when this is set.
    /// </summary>
    private bool iapAvailable;

    /// <summary>
    /// The three conversion definitions supply Result.Amount, which scales per-second income in the
    /// IapPrice formula in Update.
    /// </summary>
    private TransactionDefinition moneyConversion;

    private TransactionDefinition scienceConversion;

    private TransactionDefinition eventCurrencyConversion;

    private readonly Property<string> componentNameProperty = new Property<string>();

    /// <summary>
    /// Resource amounts stay at -1 until Update finds the structure's first resource in the save
    /// data.
    /// </summary>
    private readonly DoubleProperty resource1Property = new DoubleProperty(-1);

    private readonly DoubleProperty resource2Property = new DoubleProperty(-1);

    private readonly DoubleProperty upgradeCostProperty = new DoubleProperty(-1);
    
    private readonly Property<string> upgradeEffectIconProperty = new Property<string>();
    
    private readonly DoubleProperty upgradeEffectProperty = new DoubleProperty(-1);
    
    private readonly IntProperty crewEffectProperty = new IntProperty(0);
    
    private readonly IntProperty achievementsEffectProperty = new IntProperty(0);
    
    private readonly Property<string> upgradeCostTypeProperty = new Property<string>();
    
    private readonly DoubleProperty levelProperty = new DoubleProperty(-1);
    
    private readonly DoubleProperty maxLevelProperty = new DoubleProperty(-1);
    
    private readonly IntProperty levelsToUpgradeProperty = new IntProperty(-1);
    
    private readonly BoolProperty canUpgradeProperty = new BoolProperty(false);
    
    private readonly BoolProperty flashCantUpgradeProperty = new BoolProperty(false);
    
    private readonly BoolProperty showInfoModeProperty = new BoolProperty(false);
    
    private readonly Property<string> nameProperty = new Property<string>();
    
    private readonly IntProperty tierProperty = new IntProperty();
    
    private readonly Property<string> tierTextProperty = new Property<string>();
    
    /// <summary>
    /// Starts as an empty list; OnUpgrade clears and refills it with the new tier's per-level
    /// increases.
    /// </summary>
    private readonly Property<ResourceListContext> resourceListProperty = new Property<ResourceListContext>(new ResourceListContext());
    
    private readonly Property<ResourceContext> upgradeCostContextProperty = new Property<ResourceContext>();
    
    private readonly Property<StructureResourceContext> sliderContextProperty = new Property<StructureResourceContext>();
    
    private readonly Property<string> iconProperty = new Property<string>();
    
    private readonly BoolProperty isTierUpgradeProperty = new BoolProperty(false);
    
    private readonly BoolProperty isLockedProperty = new BoolProperty();
    
    private readonly Property<string> lockedTimerProperty = new Property<string>();
    
    private readonly Property<string> lockedTimerMaxProperty = new Property<string>();
    
    private readonly BoolProperty unlockVideoAvailableProperty = new BoolProperty();
    
    private readonly BoolProperty skipButtonVisibleProperty = new BoolProperty();
    
    private readonly DoubleProperty percentUsedOnEndProperty = new DoubleProperty(1);
    
    /// <summary>
    /// While false, Update skips locking, pricing and the Tier/Level sync; it turns false when the
    /// cost is zero or repricing throws in OnUpgrade.
    /// </summary>
    private readonly BoolProperty tierUpgradeAvailableProperty = new BoolProperty(true);
    
    private readonly DoubleProperty lockedTimerPercentProperty = new DoubleProperty();

    private readonly BoolProperty flashedProperty = new BoolProperty();

    private readonly DoubleProperty iapPriceProperty = new DoubleProperty();
    
    private readonly BoolProperty iapDisplayedProperty = new BoolProperty();
    
    private readonly BoolProperty iapPanelDisplayedProperty = new BoolProperty();
    
    private readonly Property<string> structureIdProperty = new Property<string>();

    private List<ResourceListContext> contextsSinceLastFlight = new List<ResourceListContext>();

    // Upgrade has been performed since last structure update, so we know something has changed in supply of additional resources.
    // Example: upgrading the deployment bay increases what maneuvering craft collect.
    public bool Upgraded { get; internal set; }

    /// <summary>
    /// Order matters here: EquippedComponent and ComponentDefinition must be set, and Level read,
    /// before UpdateEffectsAfterUpgrade at the end indexes the tier list.
    /// </summary>
    public RocketUpgradeableComponentContext(IdleRocketGame game, StructureHUDContext parentContext, Structure structureModel, IdleRocketSave.StructureComponent component, UnlockVideoReward videoReward, StructureResourceContext sliderContext)
    {
      EquippedComponent = component;
      this.videoReward = videoReward;
      ComponentDefinition = Definitions.GetComponentDefinition(EquippedComponent.ComponentId);

      Icon = ComponentDefinition.Icon;

      Level = EquippedComponent.Level;
      SliderContext = sliderContext;
      this.structureModel = structureModel;

      ComponentName = component.ComponentId;

      this.game = game;

      type = Definitions.GetComponentDefinition(component.ComponentId).ComponentType;

      // The first price comes from the two-argument CalcUpgradePrice overload, without buy mode or
      // structure; Update later replaces it through GetUpgradeCost.
      var upgradeCostDef = game.CalcUpgradePrice(EquippedComponent);
      UpgradeCostType = upgradeCostDef.Type;
      UpgradeCost = upgradeCostDef.Amount;
      UpgradeCostContext = new ResourceContext(Definitions.GetResourceDefinition(UpgradeCostType).Icon, UpgradeCostType, UpgradeCost);

      iapAvailable = MelnoviaMain.Instance.DataManager.UseCloudSave;

      // A zero cost disables tier upgrades from the start, so Update never reprices this
      // component.
      if (UpgradeCost == 0)
      {
        TierUpgradeAvailable = false;
      }

      BuyMode = BuyModeContext.BuyMode.Single;

      Name = component.ComponentId;
      Tier = component.Tier;

      this.parentContext = parentContext;

      moneyConversion = MelnoviaMain.Instance.DataManager.GetTransactionDefinition("UpgradeMoneyConversionEffect");
      scienceConversion = MelnoviaMain.Instance.DataManager.GetTransactionDefinition("UpgradeScienceConversionEffect");
      eventCurrencyConversion = MelnoviaMain.Instance.DataManager.GetTransactionDefinition("UpgradeEventCurrencyConversionEffect");

      UpdateEffectsAfterUpgrade();
    }

    public override bool Initialized
    {
      get { return true; }
    }

    public string ComponentName
    {
      get { return this.componentNameProperty.Value; }
      set { this.componentNameProperty.Value = value; }
    }

    public double Resource1
    {
      get { return this.resource1Property.Value; }
      set { this.resource1Property.Value = value; }
    }

    public double Resource2
    {
      get { return this.resource2Property.Value; }
      set { this.resource2Property.Value = value; }
    }

    public double UpgradeCost
    {
      get { return this.upgradeCostProperty.Value; }
      set { this.upgradeCostProperty.Value = value; }
    }
    
    public string UpgradeEffectIcon
    {
      get { return this.upgradeEffectIconProperty.Value; }
      set { this.upgradeEffectIconProperty.Value = value; }
    }
    
    public double UpgradeEffect
    {
      get { return this.upgradeEffectProperty.Value; }
      set { this.upgradeEffectProperty.Value = value; }
    }
    
    public int CrewEffect
    {
      get { return this.crewEffectProperty.Value; }
      set { this.crewEffectProperty.Value = value; }
    }
    
    public int AchievementsEffect
    {
      get { return this.achievementsEffectProperty.Value; }
      set { this.achievementsEffectProperty.Value = value; }
    }
    
    public string UpgradeCostType
    {
      get { return this.upgradeCostTypeProperty.Value; }
      set { this.upgradeCostTypeProperty.Value = value; }
    }
    
    public double Level
    {
      get { return this.levelProperty.Value; }
      set { this.levelProperty.Value = value; }
    }
    
    public double MaxLevel
    {
      get { return this.maxLevelProperty.Value; }
      set { this.maxLevelProperty.Value = value; }
    }
    
    public int LevelsToUpgrade
    {
      get { return this.levelsToUpgradeProperty.Value; }
      set { this.levelsToUpgradeProperty.Value = value; }
    }
    
    public bool CanUpgrade
    {
      get { return this.canUpgradeProperty.Value; }
      set { this.canUpgradeProperty.Value = value; }
    }
    
    public bool FlashCantUpgrade
    {
      get { return this.flashCantUpgradeProperty.Value; }
      set { this.flashCantUpgradeProperty.Value = value; }
    }
    
    public bool ShowInfoMode
    {
      get { return this.showInfoModeProperty.Value; }
      set { this.showInfoModeProperty.Value = value; }
    }
    
    public string Name
    {
      get { return this.nameProperty.Value; }
      set { this.nameProperty.Value = value; }
    }
    
    /// <summary>
    /// The setter keeps TierText in step, e.g. Tier 3 gives "3".
    /// </summary>
    public int Tier
    {
      get { return this.tierProperty.Value; }
      set
      {
        this.tierProperty.Value = value;
        TierText = value.ToString();
      }
    }
    
    public string TierText
    {
      get { return this.tierTextProperty.Value; }
      set { this.tierTextProperty.Value = value; }
    }
    
    public ResourceListContext ResourceList
    {
      get { return this.resourceListProperty.Value; }
      set { this.resourceListProperty.Value = value; }
    }
    
    public ResourceContext UpgradeCostContext
    {
      get { return this.upgradeCostContextProperty.Value; }
      set { this.upgradeCostContextProperty.Value = value; }
    }
    
    public StructureResourceContext SliderContext
    {
      get { return this.sliderContextProperty.Value; }
      set { this.sliderContextProperty.Value = value; }
    }
    
    public string Icon
    {
      get { return this.iconProperty.Value; }
      set { this.iconProperty.Value = value; }
    }
    
    public bool IsTierUpgrade
    {
      get { return this.isTierUpgradeProperty.Value; }
      set { this.isTierUpgradeProperty.Value = value; }
    }
    
    public bool IsLocked
    {
      get { return this.isLockedProperty.Value; }
      set { this.isLockedProperty.Value = value; }
    }
    
    public string LockedTimer
    {
      get { return this.lockedTimerProperty.Value; }
      set { this.lockedTimerProperty.Value = value; }
    }
    
    public string LockedTimerMax
    {
      get { return this.lockedTimerMaxProperty.Value; }
      set { this.lockedTimerMaxProperty.Value = value; }
    }
    
    public bool UnlockVideoAvailable
    {
      get { return this.unlockVideoAvailableProperty.Value; }
      set { this.unlockVideoAvailableProperty.Value = value; }
    }
    
    public bool SkipButtonVisible
    {
      get { return this.skipButtonVisibleProperty.Value; }
      set { this.skipButtonVisibleProperty.Value = value; }
    }
    
    public double PercentUsedOnEnd
    {
      get { return this.percentUsedOnEndProperty.Value; }
      set { this.percentUsedOnEndProperty.Value = value; }
    }
    
    public bool TierUpgradeAvailable
    {
      get { return this.tierUpgradeAvailableProperty.Value; }
      set { this.tierUpgradeAvailableProperty.Value = value; }
    }
    
    public double LockedTimerPercent
    {
      get { return this.lockedTimerPercentProperty.Value; }
      set { this.lockedTimerPercentProperty.Value = value; }
    }

    public bool Flashed
    {
      get { return this.flashedProperty.Value; }
      set { this.flashedProperty.Value = value; }
    }

    public double IapPrice
    {
      get { return this.iapPriceProperty.Value; }
      set { this.iapPriceProperty.Value = value; }
    }
    
    public bool IapDisplayed
    {
      get { return this.iapDisplayedProperty.Value; }
      set { this.iapDisplayedProperty.Value = value; }
    }
    
    public bool IapPanelDisplayed
    {
      get { return this.iapPanelDisplayedProperty.Value; }
      set { this.iapPanelDisplayedProperty.Value = value; }
    }
    
    public string StructureId
    {
      get { return this.structureIdProperty.Value; }
      set { this.structureIdProperty.Value = value; }
    }

    /// <summary>
    /// Locked components need more than 10 remaining seconds; unlocked ones need a next tier with
    /// an unlock longer than 10. With Tier 2 and three tiers, Tier + 1 is 3, not below 3, so the
    /// result is false; an ad must also be ready for the placement.
    /// </summary>
    public bool IsUnlockVideoAvailable()
    {
      bool videoAvailable = MelnoviaMain.Instance.PlatformManager.IsAdAvailableForPlacement(videoReward.Placement);

      if (IsLocked)
      {
        return lockedTimer > 10 && videoAvailable;
      }

      return ComponentDefinition.Tiers.Count > Tier + 1 && ComponentDefinition.Tiers[Tier + 1].UnlockDuration > 10 && videoAvailable;
    }

    public override void Update(float elapsed)
    {
      StructureId = parentContext.GetStructureId();

      if (TierUpgradeAvailable)
      {
        // Runs first so IsLocked reflects the slot before choosing between the pricing and the
        // lock-timer branch.
        checkIfLocked();
  
        if (!IsLocked)
        {
          GetUpgradeCost();

          // Without the first resource in the save, Update returns here, skipping the slider,
          // Tier/Level sync and flash logic; the second resource is then read without a key check.
          if (!game.SaveData.Resources.ContainsKey(structureModel.GetResource1()))
          {
            return;
          }
          
          Resource1 = game.SaveData.Resources[structureModel.GetResource1()];
          Resource2 = game.SaveData.Resources[structureModel.GetResource2()];

          // Uses CanUpgrade as left by the previous Update or OnUpgrade, since the comparisons
          // below set the new value after this line.
          UpgradeCostContext.Enough = CanUpgrade;
  
          // Below level cap with a tier above zero is a level upgrade paid in the first resource;
          // otherwise it is a tier upgrade paid in the second, except event structures, which pay
          // both kinds in the first with the event currency rate.
          if (Level < MaxLevel && Tier > 0)
          {
            if (!structureModel.GetStructureDefinition().IsEventStructure)
            {
              CanUpgrade = UpgradeCost <= Resource1;
              // Shortfall divided by income per second times conversion amount: cost 1000, stock
              // 400, 20 per second, amount 3 gives 600 / 60 = 10.
              IapPrice = (UpgradeCost - Resource1) / (game.MaxMoneyPerSecond * moneyConversion.Result.Amount);
              IsTierUpgrade = false;
            }
            else
            {
              CanUpgrade = UpgradeCost <= Resource1;
              IapPrice = (UpgradeCost - Resource1) / (game.MaxEventCurrencyPerSecond * eventCurrencyConversion.Result.Amount);
              IsTierUpgrade = false;
            }
          }
          else
          {
            if (!structureModel.GetStructureDefinition().IsEventStructure)
            {
              CanUpgrade = UpgradeCost <= Resource2;
              IapPrice = (UpgradeCost - Resource2) / (game.MaxSciencePerSecond * scienceConversion.Result.Amount);
              IsTierUpgrade = true;
            }
            else
            {
              CanUpgrade = UpgradeCost <= Resource1;
              IapPrice = (UpgradeCost - Resource1) / (game.MaxEventCurrencyPerSecond * eventCurrencyConversion.Result.Amount);
              IsTierUpgrade = true;
            }
          }
          
          // The cast truncates toward zero, then adds one: 10 becomes 11, 10.3 becomes 11, and a
          // surplus of -0.5 becomes 1.
          IapPrice = (int)IapPrice + 1;
          // The premium panel needs cloud save and a price under 9999.
          if (this.iapAvailable && IapPrice < 9999)
          {
            IapPanelDisplayed = true;
          }
          else
          {
            IapPanelDisplayed = false;
          }
          
          // GetUpgradeCost sets LevelsToUpgrade; zero or fewer levels block the upgrade whatever
          // the resources.
          if (LevelsToUpgrade <= 0)
          {
            CanUpgrade = false;
          }
  
          // The countdown only runs while the overlay shows, and Update(0) from OnIapUpgrade
          // leaves it unchanged.
          if (ShowInfoMode)
          {
            // hacky, we need to hide the info after a few seconds
            timeToHideInfoMode -= elapsed;
            if (timeToHideInfoMode < 0)
            {
              ShowInfoMode = false;
            }
          }

          UpdateSliderMax();
        }
       else
        {
          // Fraction of lock still left: 30 of 120 seconds gives 0.25.
          LockedTimerPercent = lockedTimer / lockedTimerMax;
          LockedTimer = LocaHelper.AsTimeString((float)lockedTimer);
          LockedTimerMax = LocaHelper.AsTimeString((float)lockedTimerMax);

          UnlockVideoAvailable = IsUnlockVideoAvailable();
        }

        // Floors the price at 1, also for the locked branch, which leaves IapPrice as the previous
        // call left it; a large surplus such as -5.2 truncates to -5, adds one to -4, and ends
        // here as 1.
        if (IapPrice < 1)
        {
          IapPrice = 1;
        }

        // Pulls Tier and Level back from the save record, which upgrades and evolves change.
        Tier = EquippedComponent.Tier;
        Level = EquippedComponent.Level;
      }

      // Runs whether or not tier upgrades are available; the slider name is the key into the
      // structure's resources.
      PercentUsedOnEnd = structureModel.StructureResources[SliderContext.Name].CappedPercent;

      SkipButtonVisible = IsLocked && lockedTimer > 10;

      // Setting Flashed true then false sends a one-shot pulse to bindings; justFlashed stops it
      // repeating while the percent stays at zero.
      if (SliderContext.Percent == 0 && !justFlashed)
      {
        Flashed = true;
        Flashed = false;
        justFlashed = true;
      }

      if (SliderContext.Percent > 0)
      {
        justFlashed = false;
      }
    }

    public void OnShowVideo()
    {
      // Starts the rewarded video only if an ad is ready for the placement; otherwise a popup is
      // shown.
      if (MelnoviaMain.Instance.PlatformManager.IsAdAvailableForPlacement(videoReward.Placement))
        MelnoviaMain.Instance.DataManager.StartRewardedVideo(videoReward);
      else
        this.parentContext.GetGameContext().ShowGenericPopup("NoVideoTitle", "NoVideoText");
    }

    public void OnUpgrade(bool iap = false)
    {
      // Equivalent to (CanUpgrade || iap) && !IsLocked: a premium purchase proceeds even when the
      // stock check fails.
      if ((CanUpgrade || (!CanUpgrade && iap)) && !IsLocked)
      {
        if (!IsTierUpgrade)
        {
          // Target level is the current level plus LevelsToUpgrade, so buy mode decides how many
          // levels one call applies.
          EquippedComponent = game.UpgradeRocketPart(EquippedComponent, UpgradeCost, EquippedComponent.Level + LevelsToUpgrade, structureModel.SlotIdx, structureModel.GetResource1(), structureModel.GetResource2(), iap);
          structureModel.UpdateStats();

          // refresh resources by level 1 definition
          ComponentTierDefinition tierDef = ComponentDefinition.Tiers[EquippedComponent.Tier];
          Dictionary<string, double> resIncrDict = tierDef.LevelIncrease;

          // Rebuilds the displayed per-level increases from the tier now equipped.
          this.ResourceList.Clear();
          foreach (var res in resIncrDict)
          {
            var resdef = Definitions.GetResourceDefinition(res.Key);
            string resicon = resdef.Icon;
            
            this.ResourceList.Add(new ResourceContext(resicon, res.Key, res.Value));
          }

          // Any exception while repricing disables TierUpgradeAvailable, which stops Update from
          // repricing and lock checks.
          try
          {
            GetUpgradeCost();
          }
          catch (Exception)
          {
            TierUpgradeAvailable = false;
          }

          // Read straight from the save, since Resource1 still holds the value from before the
          // upgrade.
          CanUpgrade = UpgradeCost <= game.SaveData.Resources[structureModel.GetResource1()];          
          Name = EquippedComponent.ComponentId;
          Tier = EquippedComponent.Tier;
          Level = EquippedComponent.Level;

          Upgraded = true;

          // Only the level-upgrade branch refreshes the parent map.
          this.parentContext.Map.OnUpgrade();
          UpdateEffectsAfterUpgrade();
        }
        else
        {
          // The next tier's unlock time picks the path: above zero goes through UpgradeRocketPart
          // with one level added; zero evolves at once below.
          double nextTierLockTime = Definitions.GetComponentDefinition(EquippedComponent.ComponentId).Tiers[EquippedComponent.Tier + 1].UnlockDuration;

          if (nextTierLockTime > 0)
          {
            EquippedComponent = game.UpgradeRocketPart(EquippedComponent, UpgradeCost, EquippedComponent.Level + 1, structureModel.SlotIdx, structureModel.GetResource1(), structureModel.GetResource2());
            structureModel.UpdateStats();

            // refresh resources by level 1 definition
            ComponentTierDefinition tierDef = ComponentDefinition.Tiers[EquippedComponent.Tier];
            Dictionary<string, double> resIncrDict = tierDef.LevelIncrease;

            this.ResourceList.Clear();
            foreach (var res in resIncrDict)
            {
              var resdef = Definitions.GetResourceDefinition(res.Key);
              string resicon = resdef.Icon;

              this.ResourceList.Add(new ResourceContext(resicon, res.Key, res.Value));
            }

            // Repriced here only when TierUpgradeAvailable is false; otherwise the next Update's
            // GetUpgradeCost reprices.
            if (!TierUpgradeAvailable)
            {
              GetUpgradeCost();
            }

            CanUpgrade = UpgradeCost <= game.SaveData.Resources[structureModel.GetResource1()];
            Name = EquippedComponent.ComponentId;
            Tier = EquippedComponent.Tier;
            Level = EquippedComponent.Level;

            Upgraded = true;
            UpdateEffectsAfterUpgrade();
          }
          else
          {
            // Immediate evolve deducts the cost directly from the save, from the same resource
            // that Update compared against.
            if (!this.structureModel.GetStructureDefinition().IsEventStructure)
            {
              game.SaveData.Resources[structureModel.GetResource2()] -= UpgradeCost;
            }
            else
            {
              game.SaveData.Resources[structureModel.GetResource1()] -= UpgradeCost;
            }

            // Built before Tier++, so the number is the new tier, padded to two digits: going to
            // tier 4 of component X logs "Evolve_X_04".
            Tracking.TrackEvent("Evolve_" + EquippedComponent.ComponentId + "_" + (EquippedComponent.Tier + 1).ToString("D2"));
            EquippedComponent.Level = 1;
            EquippedComponent.Tier++;
          }
        }

        // Set on every branch that performs an upgrade, but not on the locked or can't-upgrade
        // paths.
        structureModel.ForcePremiumUpdate = true;

        SoundManager.PlaySound("ButtonClick");
      }
      else if (IsLocked)
      {
        // A locked component routes the click to the parent's tier-upgrade display instead.
        this.parentContext.DisplayTierUpgrade(this);
      }
      else
      {
        // Both flags are pulsed true then false so bound views react once without leaving state
        // set.
        FlashCantUpgrade = true;
        FlashCantUpgrade = false;
        
        IapDisplayed = true;
        IapDisplayed = false;
      }
    }
    
    public void OnIapUpgrade()
    {
      // Too little premium currency opens the shop for the premium item with IapPrice passed, and
      // nothing else happens.
      if (MelnoviaMain.Instance.DataManager.GetItemAmount("Premium") < IapPrice)
      {
        Tracking.SetNewReferrer("Upgrade");
        this.parentContext.GetGameContext().ToggleIapShopContext("Premium", IapPrice);
        return;
      }
      
      Debug.Log("IAPUpgrade");
      // Picks the same conversion Update used to price IapPrice: money for level upgrades, science
      // for tier upgrades, event currency for event structures.
      if (!structureModel.GetStructureDefinition().IsEventStructure)
      {
        if (!IsTierUpgrade)
        {
          MelnoviaMain.Instance.DataManager.ExecuteTransaction("UpgradeMoneyConversionEffect", true, true, (int) IapPrice);
        }
        else
        {
          MelnoviaMain.Instance.DataManager.ExecuteTransaction("UpgradeScienceConversionEffect", true, true, (int) IapPrice);
        }
      }
      else
      {
        MelnoviaMain.Instance.DataManager.ExecuteTransaction("UpgradeEventCurrencyConversionEffect", true, true, (int) IapPrice);
      }
      
      // After the conversion, Update(0) reprices and rereads resources without advancing the info
      // timer, then OnUpgrade(true) upgrades even if CanUpgrade stayed false.
      this.game.ApplyExistingPremiumEffects(false);
      Update(0);
      OnUpgrade(true);
    }
    
    private void checkIfLocked()
    {
      // Matches the slot's locked entries against Name, which holds the component id; the first
      // match wins.
      var item = structureModel.Slot.TierUpgradeLockedComponents.Where(x => x.ComponentId.Equals(Name)).FirstOrDefault();

      bool wasLocked = IsLocked;
      
      // UpgradeCost here is from the previous GetUpgradeCost; zero disables tier upgrades for
      // good.
      if (UpgradeCost == 0)
      {
        TierUpgradeAvailable = false;
      }
      
      if (item != null)
      {
        IsLocked = true;
        lockedTimer = item.TimeLockInSeconds;
        lockedTimerMax = item.TotalTimeLockInSeconds;
      }
      else
      {
        IsLocked = false;
        lockedTimer = -1;
        lockedTimerMax = -1;
      }

      // Only the locked-to-unlocked transition refreshes crew unlocks and the map, so it fires
      // once per unlock.
      if (!IsLocked && wasLocked)
      {
        this.parentContext.UpdateCrewUnlock();
        this.parentContext.Map.OnUpgrade();
      }
    }

    // Called after an upgrade, updates the max level and the upgrade effect display
    public void UpdateEffectsAfterUpgrade()
    {
      // Update the upgrade effect displays
      ComponentTierDefinition tierDef = ComponentDefinition.Tiers[EquippedComponent.Tier];
      // Fixed at 50 for every tier; GetUpgradeCost caps LevelsToUpgrade with the tier definition's
      // own MaxLevel instead.
      MaxLevel = 50;

      // If we are at level 50 & there is an upgradeable tier, display the tier upgrade preview
      if (Level >= MaxLevel && ComponentDefinition.Tiers.Count > EquippedComponent.Tier + 1)
      {
        tierDef = ComponentDefinition.Tiers[EquippedComponent.Tier + 1];
        Dictionary<string, double> attributesDict = tierDef.Attributes;
        // Shows the second attribute when there are several, else the only one.
        var results = attributesDict.ElementAt(attributesDict.Count > 1 ? 1 : 0);
        UpgradeEffect = results.Value;
        UpgradeEffectIcon = Definitions.GetResourceDefinition(results.Key).Icon;
      }
      else    // Otherwise we just display the regular level-ups
      {
        Dictionary<string, double> resIncrDict = tierDef.LevelIncrease;
        // With zero or several increases the previous effect and icon are kept unchanged.
        if (resIncrDict.Count == 1)
        {
          var results = resIncrDict.ElementAt(0);
          UpgradeEffect = results.Value;
          UpgradeEffectIcon = Definitions.GetResourceDefinition(results.Key).Icon;
        }
      }
    }

    public void OnShowInfoMode()
    {
      // Toggling also restarts the countdown, so the overlay hides after INFO_MODE_HIDE_TIME
      // whether it was just opened or closed.
      ShowInfoMode = !ShowInfoMode;
      timeToHideInfoMode = INFO_MODE_HIDE_TIME;
    }

    public void UpdateCrewInfluenceInfo()
    {
      // Turns the crew multiplier into a percentage: 1.25 gives 25, 0.9 gives -10.
      CrewEffect = (int)System.Math.Round((structureModel.GetCrewInfluenceForResource(ComponentDefinition.ResourceName) - 1) * 100);
    }
    
    // Turns out achievements/membership would be the same for all similar structure components, but this is semi-leftover for the iconized achievements bonus display
    public void UpdateAchievementsInfluenceInfo()
    {
      // Rockets, space stations and space bases each map to a bonus type; any other structure
      // leaves AchievementsEffect untouched.
      BonusEffect effType = BonusEffect.Other;

      if (structureModel is RocketModel)
      {
        effType = BonusEffect.RocketAttribute;
      }
      else if (structureModel is SpaceStationModel)
      {
        effType = BonusEffect.SpaceStationAttribute;
      }
      else if (structureModel is SpaceBaseModel)
      {
        effType = BonusEffect.SpaceBaseAttribute;
      }

      if (effType != BonusEffect.Other)
      {
        // Same percentage conversion as crew: a multiplier of 1.1 gives 10.
        AchievementsEffect = (int)System.Math.Round((this.game.BonusManager.GetMultiplier((int) effType) - 1) * 100);
      }
    }

    public void UpdateSliderMax()
    {
      // Upgraded attribute times crew multiplier: 200 with 1.5 gives a maximum of 300.
      SliderContext.Max = structureModel.GetUpgradedAttribute(ComponentDefinition.ResourceName) * structureModel.GetCrewInfluenceForResource(ComponentDefinition.ResourceName);
    }

    public void InstantEvolve()
    {
      structureModel.InstantTierUpgrade(EquippedComponent);
    }

    public void GetUpgradeCost()
    {
      if (BuyMode == BuyModeContext.BuyMode.Max)
      {
        UpgradeCost = double.MaxValue;
        LevelsToUpgrade = 0;
      }

      // Passes the buy mode's integer value and the structure, unlike the constructor's call.
      var upgradeCostDef = game.CalcUpgradePrice(EquippedComponent, (int) BuyMode, structureModel);
      UpgradeCost = upgradeCostDef.Amount;
      UpgradeCostType = upgradeCostDef.Type;

      // The buy mode's integer value, capped at the levels left in the tier (at least one, for
      // the evolve), is the level count.
      LevelsToUpgrade = Math.Min((int) BuyMode, Math.Max(1, ComponentDefinition.Tiers[EquippedComponent.Tier].MaxLevel - EquippedComponent.Level));

      // Created once if missing, otherwise updated in place so views bound to the same context see
      // the new cost.
      if (UpgradeCostContext == null)
      {
        UpgradeCostContext = new ResourceContext(Definitions.GetResourceDefinition(UpgradeCostType).Icon, UpgradeCostType, UpgradeCost);
      } 
      else 
      {
        UpgradeCostContext.Amount = UpgradeCost;
        UpgradeCostContext.Icon = Definitions.GetResourceDefinition(UpgradeCostType).Icon;
        UpgradeCostContext.Name = UpgradeCostType;
      }
    }
  }
}
