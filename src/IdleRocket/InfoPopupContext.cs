using Melnovia;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket
{
    /// <summary>
    /// The framework's info popup (sync required, sync failed, video failed). The type names the
    /// title key; the two strings are the details passed with it.
    /// </summary>
    public class InfoPopupContext : UpdatedContext
    {
        private readonly BoolProperty showInfoPopupProperty = new BoolProperty();
        private readonly Property<string> titleProperty = new Property<string>();
        private readonly Property<string> textProperty = new Property<string>();
        private readonly Property<string> informationProperty = new Property<string>();

        private IdleRocketGameContext parentContext;

        public InfoPopupContext(IdleRocketGameContext parentContext)
        {
            this.parentContext = parentContext;
        }

        public bool ShowInfoPopup
        {
            get { return this.showInfoPopupProperty.Value; }
            set { this.showInfoPopupProperty.Value = value; }
        }

        public string Title
        {
            get { return this.titleProperty.Value; }
            set { this.titleProperty.Value = value; }
        }

        public string Text
        {
            get { return this.textProperty.Value; }
            set { this.textProperty.Value = value; }
        }

        public string Information
        {
            get { return this.informationProperty.Value; }
            set { this.informationProperty.Value = value; }
        }

        /// <summary>
        /// HIDE_INFO hides the popup; any other type shows it.
        /// </summary>
        public void Show(InfoTypes type, string text = null, string information = null)
        {
            ShowInfoPopup = type != InfoTypes.HIDE_INFO;
            if (ShowInfoPopup)
            {
                Title = type.ToString();
                Text = text;
                Information = information;
                parentContext.OpenPopup();
            }
            else
            {
                parentContext.ClosePopup();
            }
        }

        /// <summary>
        /// The popup stays while a sync is required.
        /// </summary>
        public void OnClose()
        {
            if (!MelnoviaMain.Instance.DataManager.SyncRequired)
            {
                ShowInfoPopup = false;
                parentContext.ClosePopup();
            }
        }

        public override void Update(float elapsed)
        {
        }
    }
}
