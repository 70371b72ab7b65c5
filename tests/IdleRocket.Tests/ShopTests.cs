/*
 * Drives the item shop, premium store, wheel and promos through the test game the way a player
 * would: taps on bound paths, confirmations, and runs of game time. Results are then checked as
 * inventory amounts read from the game data. Each test starts a fresh game with TestGame.Start.
 * The helpers read inventory amounts and overwrite them directly, and they fire the transaction
 * that unlocks promos. runDays advances time in steps of an hour so that timed promos and offers
 * move on.
 */
using System;
using Melnovia;
using Xunit;

namespace IdleRocket.Tests
{
    public class ShopTests
    {
        private static int amount(string item)
        {
            return TestGame.Data.GetItemAmount(item);
        }

        private static void setAmount(string item, int value)
        {
            // Replaces the inventory entry outright, so the amount bypasses any transaction and
            // its checks.
            TestGame.Data.CurrentData.Items[item] = new InventoryItem { Type = item, Amount = value };
        }

        /// <summary>
        /// Unlocks the promos as the tutorial does (PromoUnlockTransaction collected).
        /// </summary>
        private static void unlockPromos()
        {
            TestGame.Data.ExecuteTransaction("RocketMoney05", false, true);
        }

        /// <summary>
        /// Runs game days in steps of an hour (nothing earns before the first launch).
        /// </summary>
        private static void runDays(double days)
        {
            // A day is 86400 s, so runDays(1.1) runs 95040 s of game time in steps of 3600 s.
            TestGame.Run((float)(days * 86400), 3600f);
        }

        [Fact]
        public void ShopBuysItemsAndPodsAndInventoryUsesOwnedItems()
        {
            TestGame.Start();
            TestGame.Tap("ToggleItemShop", "Top");
            // The first item of the time-warp page is the one-hour warp; after its confirm, 170
            // Premium is left.
            Assert.Equal("Timewarp1h", TestGame.Show("ItemShop.TimeWarpPage.Items.0.TransactionId"));
            TestGame.Tap("ItemShop.TimeWarpPage.Items.0.OnClick");
            TestGame.Tap("ItemShop.Confirmation.Confirm");
            // Half a second lets the warp apply, after which the money earned over the skipped
            // time must be above zero.
            TestGame.Run(0.5f);
            Assert.Equal(170, amount("Premium"));
            var money = Convert.ToDouble(TestGame.Show("Money"));
            Assert.True(money > 0);

            // A pod costs 50 Premium, taking it from 170 to 120, and adds one LootToken1.
            TestGame.Tap("ItemShop.AllPodsBuy.0.Buy1");
            TestGame.Tap("ItemShop.Confirmation.Confirm");
            Assert.Equal(120, amount("Premium"));
            Assert.Equal(1, amount("LootToken1"));

            // Owned items (as the wheel or an offer hands them out) are used from the inventory.
            TestGame.Data.ExecuteTransaction("MoneyBoost", true, false);
            TestGame.Data.ExecuteTransaction("MoneyPack", true, false);
            TestGame.Tap("ToggleItemShop");
            TestGame.Tap("ToggleInventory");
            // Rebuilding makes the inventory pages list the items the two transactions just added.
            TestGame.Root.ItemShop.RebuildInventory();
            TestGame.Tap("ItemShop.BoostsInventory.Items.0.OnClick");
            TestGame.Tap("ItemShop.Confirmation.Confirm");
            TestGame.Tap("ItemShop.ResourcePackInventory.Items.0.OnClick");
            TestGame.Tap("ItemShop.Confirmation.Confirm");
            TestGame.Run(0.5f);
            Assert.Equal(0, amount("MoneyBoost"));
            Assert.Equal(0, amount("MoneyPack"));
            // The boost item starts a countdown of more than 3500 in MoneyBoostEffect, and the
            // pack adds money.
            Assert.True(amount("MoneyBoostEffect") > 3500);
            Assert.True(Convert.ToDouble(TestGame.Show("Money")) > money);
            Assert.Equal(90, amount("Premium"));

            // An owned InstantEvolve is spent where a tier lock ends, not by its confirm.
            TestGame.Tap("ToggleItemShop", "Top");
            TestGame.Tap("ItemShop.InstantEvolvePage.Items.0.OnClick");
            TestGame.Tap("ItemShop.Confirmation.Confirm");
            TestGame.Tap("ItemShop.InstantEvolveInventory.Items.0.OnClick");
            TestGame.Tap("ItemShop.Confirmation.Confirm");
            // One InstantEvolve remains: the page buy added it, and the inventory confirm did not
            // spend it.
            Assert.Equal(1, amount("InstantEvolve"));
        }

        [Fact]
        public void TooLittlePremiumOpensThePremiumStoreInstead()
        {
            TestGame.Start();
            TestGame.Tap("ToggleItemShop", "Top");
            // Buy12 needs more Premium than the starting balance, so the premium store opens and
            // reports 500 as the amount needed.
            TestGame.Tap("ItemShop.AllPodsBuy.0.Buy12");
            Assert.True(TestGame.Root.IapBoxDisplayed);
            Assert.Equal(500.0, TestGame.Show("IapBox.NeededAmount"));
            // Closes the store before the next attempt.
            TestGame.Tap("ToggleIapShop");

            setAmount("Premium", 50);
            TestGame.Tap("ItemShop.InstantEvolvePage.Items.1.OnClick");
            TestGame.Tap("ItemShop.Confirmation.Confirm");
            Assert.True(TestGame.Root.IapBoxDisplayed);
            Assert.Equal(40.0, TestGame.Show("IapBox.NeededAmount"));
            // The refused purchase changes nothing: Premium stays at 50 and no LootToken1 is
            // granted.
            Assert.Equal(50, amount("Premium"));
            Assert.Equal(0, amount("LootToken1"));
        }

        [Fact]
        public void RealMoneyPurchasesGrantNothing()
        {
            TestGame.Start();
            // Opens the premium store on its Premium tab, then taps every real-money item and
            // restore purchases. In the test game none of these grants anything.
            TestGame.Tap("ToggleIapShop", "Premium", "0");
            for (var i = 0; i < TestGame.Root.IapBox.Iaps.Count; i++)
            {
                TestGame.Tap("IapBox.Iaps." + i + ".OnClick");
            }
            TestGame.Tap("Options.RestorePurchases");

            // SpecialOffer1 (premium) is bought, then the real-money SpecialOffer2 is offered on day 3.
            unlockPromos();
            // A short run starts the first promo, SpecialOffer1, which is paid for in premium.
            runDays(0.01);
            TestGame.Tap("ItemShop.StardustSpecialOffer.Buy");
            // Another 2.1 days bring in the real-money SpecialOffer2.
            runDays(2.1);
            Assert.Equal("SpecialOffer2", TestGame.Root.ItemShop.CurrentPromo);
            TestGame.Tap("ItemShop.IapSpecialOffer.Buy");
            TestGame.Run(0.5f);

            Assert.Equal(100, amount("Premium"));
            Assert.Equal(0, amount("RLM"));
            Assert.Equal(0, amount("InstantEvolve"));
            // After the real-money taps, no purchase confirmation stays open and no loading state
            // is left on.
            Assert.False(TestGame.Root.PurchaseConfirmationDisplayed);
            Assert.False(TestGame.Root.IsLoading);
        }

        [Fact]
        public void MultiplierOfferSpendsPremiumAndRaisesTheMultiplier()
        {
            TestGame.Start();
            unlockPromos();
            // Just over a day ends SpecialOffer1, and the multiplier promo follows it.
            runDays(1.1);
            Assert.True(TestGame.Root.ItemShop.MultiplierAvailable);
            TestGame.Tap("ItemShop.MultiplierOffer.Buy");
            Assert.Equal(100, amount("Premium"));
            Assert.Equal(2, amount("PremiumMultiplier"));
            // The multiplier rises to 2, and the offer then shows 3 as its next step.
            Assert.Equal(3.0, TestGame.Show("ItemShop.MultiplierOffer.ToMultiplier"));
        }

        [Fact]
        public void MultiplierOfferIsRefusedAtTheCap()
        {
            TestGame.Start();
            setAmount("Premium", 5000);
            setAmount("PremiumMultiplier", 9);
            unlockPromos();
            runDays(1.1);
            var offer = TestGame.Root.ItemShop.MultiplierOffer;
            offer.Buy();
            offer.Buy();
            // Starting at 9, the two buys together spend 900 (5000 to 4100) and raise the
            // multiplier by one, so one of them is refused at 10.
            Assert.Equal(10, amount("PremiumMultiplier"));
            Assert.Equal(4100, amount("Premium"));
        }

        [Fact]
        public void BoostItemRunsItsTimerAndMultipliesIncome()
        {
            TestGame.Start();
            // Launching the selected structure and running 3 s gives the base income to compare
            // with.
            TestGame.Tap("SelectedStructureContext.OnClicked");
            TestGame.Run(3);
            var income = Convert.ToDouble(TestGame.Show("MoneyIncome"));
            TestGame.Tap("ToggleItemShop", "Top");
            TestGame.Tap("ItemShop.BoostsPage.Items.0.OnClick");
            TestGame.Tap("ItemShop.Confirmation.Confirm");
            TestGame.Tap("ToggleItemShop");
            TestGame.Run(1, 0.5f);
            // After one second in half-second steps, income is exactly double the base.
            Assert.Equal(2 * income, Convert.ToDouble(TestGame.Show("MoneyIncome")));
            TestGame.Run(9, 0.5f);

            // After about 10 s of game time the boost has between 3585 and 3595 left, and its
            // remaining text starts with 0:59:5.
            Assert.InRange(amount("MoneyBoostEffect"), 3585, 3595);
            Assert.Equal("0:59:5", ((string)TestGame.Show("MoneyBoostRemaining")).Substring(0, 6));

            // With no ad available, the video shows the no-video popup and adds no boost time.
            TestGame.Tap("VideoBoost.OnWatchVideo");
            Assert.Equal("NoVideoTitle", TestGame.Show("GenericPopup.Title"));
            Assert.InRange(amount("MoneyBoostEffect"), 3585, 3595);
        }

        [Fact]
        public void WheelSpinPaysTheRolledSegment()
        {
            TestGame.Start();
            TestGame.Tap("ToggleWheelOfFortune");
            var wheel = TestGame.Root.WheelOfFortune;
            var before = new System.Collections.Generic.Dictionary<string, int>();
            // Records each possible prize's amount before the spin, so the gain can be checked
            // whichever segment is rolled.
            foreach (var chance in wheel.Transaction.RandomResults[0].Chances)
            {
                before[chance.Type] = amount(chance.Type);
            }
            TestGame.Tap("WheelOfFortune.Spin");

            // Roll indexes the won chance. The spin also uses up the free spin, leaving 0.
            var won = wheel.Transaction.RandomResults[0].Chances[wheel.Roll];
            Assert.Equal(before[won.Type] + won.Amount, amount(won.Type));
            Assert.Equal(0, amount("WheelFreeSpin"));
        }

        [Fact]
        public void WheelSpinWithoutAFreeSpinOpensItsStoreAndRollsNothing()
        {
            TestGame.Start();
            setAmount("WheelFreeSpin", 0);
            var premium = amount("Premium");
            TestGame.Tap("WheelOfFortune.Spin");
            Assert.True(TestGame.Root.IapBoxDisplayed);
            // Roll stays at -1 when nothing was rolled, and no Premium is spent.
            Assert.Equal(-1, TestGame.Root.WheelOfFortune.Roll);
            Assert.Equal(premium, amount("Premium"));
        }

        [Fact]
        public void PromoStartsTimedAndTheShopShowsItsOfferUntilTheNextPromo()
        {
            TestGame.Start();
            unlockPromos();
            runDays(0.01);
            var shop = TestGame.Root.ItemShop;
            Assert.Equal("SpecialOffer1", shop.CurrentPromo);
            Assert.True(TestGame.Root.SpecialOfferAvailable);
            var offer = shop.StardustSpecialOffer;
            // The offer built when the promo starts has three items, and it stays the same
            // instance over later frames.
            Assert.Equal(3, offer.Items.Count);
            TestGame.Run(1);
            Assert.Same(offer, shop.StardustSpecialOffer);

            // SpecialOffer1 ends after a day and the income promo follows: the old offer goes.
            runDays(1.1);
            Assert.Equal("MultiplierOffer1", shop.CurrentPromo);
            Assert.False(shop.StardustOfferAvailable);
            Assert.Null(shop.StardustSpecialOffer);
            Assert.True(shop.MultiplierAvailable);
        }

        [Fact]
        public void ShopBuiltWithALivePromoAndEventShowsThemAndTheEventPodGoesWithItsEnd()
        {
            TestGame.Start();
            unlockPromos();
            // 3660 s in one-minute steps, so the promo is past its first hour. A new
            // ItemShopContext built now must pick up the running promo and event; the event adds
            // the second pod to buy.
            TestGame.Run(3660, 60f);
            var shop = new ItemShopContext(TestGame.Root);
            Assert.Equal("SpecialOffer1", shop.CurrentPromo);
            Assert.NotNull(shop.StardustSpecialOffer);
            Assert.Equal(2, shop.AllPodsBuy.Count);

            // Event1 ends while SpecialOffer1 still runs: its pod leaves the buy and open lists.
            shop = TestGame.Root.ItemShop;
            Assert.Contains(shop.AllPodsOpen, pod => pod.BoxType == "LootTokenEvent1");
            // Ends Event1 directly; two seconds then let the live shop drop its pod.
            TestGame.Data.ConsumePromo("Event1");
            TestGame.Run(2);
            Assert.Equal("SpecialOffer1", shop.CurrentPromo);
            Assert.Equal(1, shop.AllPodsBuy.Count);
            Assert.DoesNotContain(shop.AllPodsOpen, pod => pod.BoxType == "LootTokenEvent1");
        }

        [Fact]
        public void InstantEvolveItemsShowTheirResultTranslated()
        {
            TestGame.Start();
            TestGame.Tap("ToggleItemShop", "Top");
            // A short run lets the page fill in its translated result strings.
            TestGame.Run(0.1f);
            Assert.Equal("Get one", TestGame.Show("ItemShop.InstantEvolvePage.Items.0.Result"));
            Assert.Equal("Get a bundle", TestGame.Show("ItemShop.InstantEvolvePage.Items.1.Result"));
        }
    }
}
