/*
 * Keeps the selected purchase-quantity mode in a static property that every caller reads, plus one
 * bound flag per mode for the buttons. Each OnSelect handler goes through selectBuyMode, which
 * sets exactly one flag true.
 */
namespace IdleRocket {
    using Slash.Unity.DataBind.Core.Data;

    public class BuyModeContext : Context {

        /// <summary>
        /// Single and Ten carry the values 1 and 10. Info is 0 and Max is int.MaxValue.
        /// </summary>
        public enum BuyMode {
            Info = 0,
            Single = 1,
            Ten = 10,
            Max = int.MaxValue
        }

        /// <summary>
        /// Static, so the latest selection from any instance wins. Constructing a new instance
        /// resets it to Single.
        /// </summary>
        public static BuyMode CurrentBuyMode { get; private set; }

        private readonly BoolProperty infoSelectedProperty = new BoolProperty(false);
        public bool InfoSelected { get { return this.infoSelectedProperty.Value; } set { this.infoSelectedProperty.Value = value; } }

        private readonly BoolProperty singleSelectedProperty = new BoolProperty(false);
        public bool SingleSelected { get { return this.singleSelectedProperty.Value; } set { this.singleSelectedProperty.Value = value; } }

        private readonly BoolProperty tenSelectedProperty = new BoolProperty(false);
        public bool TenSelected { get { return this.tenSelectedProperty.Value; } set { this.tenSelectedProperty.Value = value; } }

        private readonly BoolProperty maxSelectedProperty = new BoolProperty(false);
        public bool MaxSelected { get { return this.maxSelectedProperty.Value; } set { this.maxSelectedProperty.Value = value; } }

        public BuyModeContext() {
            this.selectBuyMode(BuyMode.Single);
        }

        private void selectBuyMode(BuyMode mode) {
            // The static mode is written before the flags, and the four comparisons leave only the
            // matching flag true.
            CurrentBuyMode = mode;
            this.InfoSelected = (mode == BuyMode.Info);
            this.SingleSelected = (mode == BuyMode.Single);
            this.TenSelected = (mode == BuyMode.Ten);
            this.MaxSelected = (mode == BuyMode.Max);
        }

        public void OnSelectInfo() {
            this.selectBuyMode(BuyMode.Info);
            UnityEngine.Debug.Log("Buy mode info selected");
        }

        public void OnSelectSingle() {
            this.selectBuyMode(BuyMode.Single);
            UnityEngine.Debug.Log("Buy mode single selected");
        }

        public void OnSelectTen() {
            this.selectBuyMode(BuyMode.Ten);
            UnityEngine.Debug.Log("Buy mode ten selected");
        }

        public void OnSelectMax() {
            this.selectBuyMode(BuyMode.Max);
            UnityEngine.Debug.Log("Buy mode max selected");
        }
    }
}
