/*
 * Backs one container page in the item shop. The constructor reads the container's icon and its
 * two tier prices. Update refreshes the held amount and whether the container can be opened.
 * OpenContainer runs the open transaction asynchronously and turns the returned rewards into the
 * reveal list on the game context. Buy1 and Buy12 show a purchase confirmation for a tier
 * transaction when the Premium balance covers the price and buying is allowed; otherwise they open
 * the Premium purchase shop. shopContext and game are used from the base class.
 */
using Melnovia;
using Lean;
using Slash.Unity.DataBind.Core.Data;
using UnityEngine;

namespace IdleRocket
{
    public class BoxContext : ItemShopOneColumnPageContext
    {
        private readonly Property<string> boxTypeProperty = new Property<string>();

        private readonly Property<string> contentsProperty = new Property<string>();

        private readonly Property<string> iconProperty = new Property<string>();

        private readonly DoubleProperty amountProperty = new DoubleProperty();

        private readonly BoolProperty canOpenProperty = new BoolProperty();

        private readonly BoolProperty failFlashProperty = new BoolProperty();

        private readonly BoolProperty iapDisplayedProperty = new BoolProperty();

        private readonly BoolProperty isBuyProperty = new BoolProperty();

        private readonly DoubleProperty price1Property = new DoubleProperty();

        private readonly DoubleProperty price12Property = new DoubleProperty();

        private readonly Property<string> amount1Property = new Property<string>();

        private readonly Property<string> amount2Property = new Property<string>();

        public string BoxType { get { return this.boxTypeProperty.Value; } set { this.boxTypeProperty.Value = value; } }

        public string Contents { get { return this.contentsProperty.Value; } set { this.contentsProperty.Value = value; } }

        public string Icon { get { return this.iconProperty.Value; } set { this.iconProperty.Value = value; } }

        public double Amount { get { return this.amountProperty.Value; } set { this.amountProperty.Value = value; } }

        public bool CanOpen { get { return this.canOpenProperty.Value; } set { this.canOpenProperty.Value = value; } }

        public bool FailFlash { get { return this.failFlashProperty.Value; } set { this.failFlashProperty.Value = value; } }

        public bool IapDisplayed { get { return this.iapDisplayedProperty.Value; } set { this.iapDisplayedProperty.Value = value; } }

        public bool IsBuy { get { return this.isBuyProperty.Value; } set { this.isBuyProperty.Value = value; } }

        public double Price1 { get { return this.price1Property.Value; } set { this.price1Property.Value = value; } }

        public double Price12 { get { return this.price12Property.Value; } set { this.price12Property.Value = value; } }

        public string Amount1 { get { return this.amount1Property.Value; } set { this.amount1Property.Value = value; } }

        public string Amount2 { get { return this.amount2Property.Value; } set { this.amount2Property.Value = value; } }

        public string TransactionID;

        private IdleRocketGameContext gameContext;

        private bool isEventBox;

        public BoxContext(string transactionID, IdleRocketGameContext gameContext, ItemShopContext parentContext, 
                          IdleRocketGame game, bool isBuy, bool isEventBox = false)
            : base("Pod", game, parentContext) {
            this.TransactionID = transactionID;
            this.gameContext = gameContext;
            this.isEventBox = isEventBox;
            this.IsBuy = isBuy;
            // The transaction id doubles as the item id counted in Update and as the transaction
            // executed in OpenContainer.
            this.BoxType = transactionID;
            TransactionDefinition td = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(transactionID);
            ResourceDefinition rd = Definitions.GetResourceDefinition(transactionID);
            this.Icon = rd.Icon;
            // Contents, Amount1 and Amount2 are text keys. For example, "LootToken1" gives
            // "LootToken1Description". Amount1 and Amount2 are passed as descriptions to
            // ShowConfirmation.
            this.Contents = this.BoxType + "Description";
            this.Amount1 = "InstantEvolveTier1GetText";
            this.Amount2 = "InstantEvolveTier2GetText";
            // The tutorial container prices both tiers from its own transaction. Other containers
            // read the transactions with a "Tier1" and "Tier2" suffix, for example
            // "LootToken1Tier1".
            if (transactionID.Equals("LootTokenTutorial")) {
                this.Price1 = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(transactionID).Cost.Amount;
                this.Price12 = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(transactionID).Cost.Amount;
            } else {
                this.Price1 = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(transactionID + "Tier1").Cost.Amount;
                this.Price12 = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(transactionID + "Tier2").Cost.Amount;
            }

            this.IapDisplayed = MelnoviaMain.Instance.DataManager.UseCloudSave;
        }

        public override void Update(float elapsed) {
            this.Amount = MelnoviaMain.Instance.DataManager.GetItemAmount(this.BoxType, 0, 0);
            // Uses this type's own count, which OpenContainer opens, so the tutorial page does not
            // show as openable from LootToken1 stock alone.
            this.CanOpen = this.Amount > 0;
            // After CanOpen is set, the tutorial page adds the LootToken1 count to the shown
            // amount. For example, 0 tutorial tokens and 3 LootToken1 show 3 with CanOpen false.
            if (BoxType.Equals("LootTokenTutorial")) {
                this.Amount += MelnoviaMain.Instance.DataManager.GetItemAmount("LootToken1", 0, 0);
            }
        }

        public void OpenContainer() {
            // Without internet validation, nothing happens, and not even the fail flash is shown.
            if (!this.gameContext.ValidateInternet())
                return;
            // Re-reads this type's own count instead of relying on Amount. On the tutorial page,
            // Amount may include LootToken1.
            this.Amount = MelnoviaMain.Instance.DataManager.GetItemAmount(this.BoxType, 0, 0);
            if(this.Amount <= 0) {
                // Setting true and then false raises two change notifications in a row, so a
                // binding can react to the rise.
                this.FailFlash = true;
                this.FailFlash = false;
                return;
            }
            // IsLoading is set before the async call and cleared first in the callback, on both
            // the success path and the failure path.
            this.gameContext.IsLoading = true;
            MelnoviaMain.Instance.DataManager.ExecuteTransactionAsync(this.BoxType, false, true, randomRewards => {
                this.gameContext.IsLoading = false;
                // A null or empty reward array counts as a failed roll. It shows the fail popup
                // and builds no reveal list.
                if (randomRewards == null || randomRewards.Length == 0) {
                    Debug.LogWarning("RandomLoot Roll failed!");
                    shopContext.GetGameContext().OpenRollFailPopup();
                    return;
                }
                // Each successful open creates a new BoxOpeningContext and collection, so the
                // previous reveal list is replaced.
                this.gameContext.Unlocks = new BoxOpeningContext(this.gameContext);
                this.gameContext.Unlocks.Unlocks = new Collection<UnlockedCharacterContext>();
                for (int i = 0; i < randomRewards.Length; ++i) {
                    var ttr = randomRewards[i];
                    bool alreadyUnlocked = false;
                    // Scans the model before UpdateCharacter runs for this reward, so the check
                    // reflects the state before this reward is applied.
                    for (int j = 0; j < this.gameContext.Model.Characters.AllCharacters.Length; ++j) {
                        if (this.gameContext.Model.Characters.AllCharacters[j].Unlocked && this.gameContext.Model.Characters.AllCharacters[j].Id.Equals(ttr.Type)) {
                            alreadyUnlocked = true;
                            break;
                        }
                    }
                    string tier = string.Empty; 
                    CharacterDefinition cd = Definitions.GetCharacterDefinition(ttr.Type);
                    if (cd != null) {
                        // The tier key comes from the first matching rarity word in the background
                        // name. No match leaves tier empty.
                        if (cd.Background.Contains("Common"))
                            tier = "Tier01";
                        else if (cd.Background.Contains("Uncommon"))
                            tier = "Tier02";
                        else if (cd.Background.Contains("Rare"))
                            tier = "Tier03";
                        else if (cd.Background.Contains("Epic"))
                            tier = "Tier04";
                        else if (cd.Background.Contains("Legendary"))
                            tier = "Tier05";
                        this.gameContext.Unlocks.Unlocks.Add(new UnlockedCharacterContext(LeanLocalization.GetTranslationText(ttr.Type), LeanLocalization.GetTranslationText(tier), cd.Icon, 
                                                                                           cd.Background, !alreadyUnlocked, ttr.Amount, this.gameContext));
                    } else {
                        // A reward with no character definition is treated as a resource. It gets
                        // the resource icon, a fixed common background and an empty tier key.
                        ResourceDefinition rd = Definitions.GetResourceDefinition(ttr.Type);
                        this.gameContext.Unlocks.Unlocks.Add(new UnlockedCharacterContext(LeanLocalization.GetTranslationText(ttr.Type), LeanLocalization.GetTranslationText(tier), rd.Icon, 
                                                                                           "Character-CharacterBGCommon", alreadyUnlocked, ttr.Amount, this.gameContext));
                    }
                    this.gameContext.Model.Characters.UpdateCharacter(ttr.Type);
                }
                // Only after every reward is listed does the reveal toggle and the character
                // overview rebuild and refresh.
                this.gameContext.ToggleCharacterUnlock();
                this.gameContext.CharacterOverview.FillCharacters();
                this.gameContext.CharacterOverview.UpdateCharacters();
                // The inventory pages are refilled for the tutorial container, for event boxes, or
                // when this type's stock has reached zero.
                if (this.BoxType.Equals("LootTokenTutorial") || this.isEventBox || MelnoviaMain.Instance.DataManager.GetItemAmount(this.BoxType, 0, 0) == 0) {
                    shopContext.FillInventoryBoxes();
                }
                // The bonus manager is told that character amounts and max levels may have
                // changed.
                game.UpdateCharacterAmount();
                game.BonusManager.CharacterAmountsChange();
                game.BonusManager.CharacterMaxLevelChange();
            });
        }

        public void Buy1() {
            Debug.Log(this.IsBuy + " " + this.Price1 + " " + MelnoviaMain.Instance.DataManager.GetItemAmount("Premium", 0, 0));
            // Confirmation is shown only when the Premium balance covers Price1 and IsBuy is true.
            // Otherwise the Premium purchase shop opens with the price cast to int, which drops
            // any fraction.
            if (MelnoviaMain.Instance.DataManager.GetItemAmount("Premium", 0, 0) >= this.Price1 && this.IsBuy)
                this.ShowConfirmation(this.TransactionID + "Tier1", this.Amount1, true);
            else {
                this.OpenPodIapShop((int)this.Price1);
            }
        }

        public void Buy12() {
            if (MelnoviaMain.Instance.DataManager.GetItemAmount("Premium", 0, 0) >= this.Price12 && this.IsBuy)
                this.ShowConfirmation(this.TransactionID + "Tier2", this.Amount2, true);
            else {
                this.OpenPodIapShop((int)this.Price12);
            }
        }

        public void OpenConfirmation() {
            // Confirmation for the base transaction, with an empty description and isBuy false.
            this.ShowConfirmation(this.TransactionID, string.Empty, false);
        }

        public void OpenShop() {
            this.gameContext.ItemShop.DisplayShop("Pods");
            // ScrollToTarget is set after the shop is displayed.
            this.gameContext.ItemShop.ScrollToTarget = "Pods";
        }

        public void OpenPodIapShop(int price) {
            this.gameContext.ItemShop.DisplayIapShop("Premium", price);
        }

        public void ShowConfirmation(string transactionID, string description, bool isBuy) {
            // The item context takes this page's IsBuy, while the isBuy parameter is passed
            // separately to the confirmation.
            shopContext.Confirmation = new ItemShopConfirmation(MelnoviaMain.Instance.DataManager.GetTransactionDefinition(transactionID), shopContext,
                                                        new ItemShopItemContext(transactionID, ItemShopItemContext.ItemType.Pod, 
                                                                                this.gameContext.Model, this.IsBuy, this, 0), 
                                                                                this, game, false, isBuy, description);
            shopContext.ShowConfirmation();
        }
    }
}
