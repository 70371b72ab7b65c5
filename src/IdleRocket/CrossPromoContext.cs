/*
 * Decides whether a cross-promotion for another game is offered, and drives its popup through
 * data-bound flags and text. The constructor fills the header, button and description text once
 * from localized strings. Update then polls remote settings and the player's saved data each frame
 * until the promo becomes available. OnOpenPopup shows the popup through the parent game context.
 * The cancel and link handlers both consume the promo in the data manager, clear both flags and
 * close the popup. Each public handler, and the frame on which the promo becomes available, sends
 * a tracking event prefixed with the promoted game's code.
 */
using Slash.Unity.DataBind.Core.Data;
using UnityEngine;

namespace IdleRocket
{
    public class CrossPromoContext : Melnovia.UpdatedContext
    {
        #region Members

        private readonly BoolProperty crossPromoAvailableProperty = new BoolProperty();
        private readonly BoolProperty showCrossPromoPopupProperty = new BoolProperty();

        private readonly Property<string> gameHeaderProperty = new Property<string>();
        private readonly Property<string> gameButtonTextProperty = new Property<string>();
        private readonly Property<string> gameDescriptionProperty = new Property<string>();

        private IdleRocketGame game;
        private IdleRocketGameContext parentContext;
        /// <summary>
        /// Code of the promoted game. It prefixes every tracking event name, for example
        /// "CICCrossPromoOpened", and it is the key passed to HadPromo and ConsumePromo.
        /// </summary>
        private string promotedGame = "CIC";

        #endregion

        #region Construction

        public CrossPromoContext(IdleRocketGame game, IdleRocketGameContext parentContext)
        {
            this.game = game;
            this.parentContext = parentContext;
            GameHeader = Lean.LeanLocalization.GetTranslationText("CICCrossPromoHeader");
            string buttonTextFormat = Lean.LeanLocalization.GetTranslationText("CrossPromoPlayButtonFormat");
            string gameDescriptionString = Lean.LeanLocalization.GetTranslationText("CrossPromoGameDescription");

            string gameName = Lean.LeanLocalization.GetTranslationText("CICName");
            string gameDescription = Lean.LeanLocalization.GetTranslationText("CICShortDescription");

            // The button format takes the game name as {0}. The description format takes the name
            // as {0} and the short description as {1}.
            GameButtonText = string.Format(buttonTextFormat, gameName);
            GameDescription = string.Format(gameDescriptionString, gameName, gameDescription);
        }

        #endregion

        #region Properties

        public bool CrossPromoAvailable
        {
            get => this.crossPromoAvailableProperty.Value;
            set => this.crossPromoAvailableProperty.Value = value;
        }

        public bool ShowCrossPromoPopup
        {
            get => this.showCrossPromoPopupProperty.Value;
            set => this.showCrossPromoPopupProperty.Value = value;
        }

        public string GameHeader
        {
            get => gameHeaderProperty.Value;
            set => gameHeaderProperty.Value = value;
        }

        public string GameButtonText
        {
            get => gameButtonTextProperty.Value;
            set => gameButtonTextProperty.Value = value;
        }

        public string GameDescription
        {
            get => gameDescriptionProperty.Value;
            set => gameDescriptionProperty.Value = value;
        }

        #endregion

        #region Implemented Methods

        public override void Update(float elapsed)
        {
            // While the promo is available this block is skipped, so the remote settings are not
            // re-read. The visible event is therefore tracked only on the frame the flag turns
            // true, until consumeAndClosePromo clears it again.
            if (!CrossPromoAvailable)
            {
                string itemKey = Melnovia.Constants.Instance.GetRemoteString("CrossPromoUnlockTransaction") ?? string.Empty;
                // A missing remote trigger becomes an empty string, which matches neither "All"
                // nor "WillChurn", so the promo stays hidden.
                string trigger = Melnovia.Constants.Instance.GetRemoteString("ShowCrossPromo") ?? string.Empty;
                bool show = trigger.Equals("All") ||
                            (trigger.Equals("WillChurn") && Melnovia.Constants.Instance.GetRemoteBool("WillChurn"));
                // Even when the trigger matches, the unlock transaction must exist among the
                // player's available transactions. The player must then hold none of that item and
                // must not have had this promo before.
                if (show && Melnovia.MelnoviaMain.Instance.DataManager.CurrentData.AvailableTransactions.ContainsKey(itemKey))
                {
                    show = Melnovia.MelnoviaMain.Instance.DataManager.GetItemAmount(itemKey) <= 0 &&
                           !Melnovia.MelnoviaMain.Instance.DataManager.HadPromo(promotedGame);
                }
                else
                {
                    show = false;
                }

                CrossPromoAvailable = show;

                if (CrossPromoAvailable)
                {
                    Melnovia.Tracking.TrackEvent(promotedGame + "CrossPromoVisible");
                }
            }
        }

        #endregion

        #region Methods

        public void OnOpenPopup()
        {
            ShowCrossPromoPopup = true;
            Melnovia.Tracking.TrackEvent(promotedGame + "CrossPromoOpened");
            parentContext.OpenPopup();
        }

        private void consumeAndClosePromo()
        {
            Melnovia.MelnoviaMain.Instance.DataManager.ConsumePromo(promotedGame, true);
            // Both flags are cleared together, so the popup hides and the entry point disappears.
            // Update evaluates availability again on later frames.
            CrossPromoAvailable = ShowCrossPromoPopup = false;
            parentContext.ClosePopup();
        }

        public void OnCancelPromo()
        {
            Melnovia.Tracking.TrackEvent(promotedGame + "CrossPromoCancelled");
            consumeAndClosePromo();
        }

        public void OnOpenLink()
        {
            Melnovia.Tracking.TrackEvent(promotedGame + "CrossPromoClicked");
            // The promo is consumed and the popup closed before the external link is opened.
            consumeAndClosePromo();
            Application.OpenURL("https://promo.example/crosspromo?test=1");
        }

        #endregion
    }
}
