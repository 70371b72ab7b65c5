using UnityEngine;

namespace Melnovia
{
    /// <summary>
    /// Non-generic base of MelnoviaMain&lt;GameData&gt;, so framework code can reach the running main
    /// object through Instance without knowing the game's save type.
    /// </summary>
    public abstract class MelnoviaMain : MonoBehaviour
    {
        public static MelnoviaMain Instance { get; private set; }

        public DataManager DataManager { get; set; }
        public PlatformManager PlatformManager { get; set; }

        public abstract bool IsReadyForSave { get; }
        public abstract bool IsReadyForInfoPopups { get; }
        public abstract bool UserSwitchInProgress { get; }

        /// <summary>
        /// Registration needs the save data loaded; MelnoviaMain&lt;GameData&gt; also waits for RUNNING.
        /// </summary>
        public virtual bool IsReadyToRegister
        {
            get { return this.DataManager != null && this.DataManager.DataLoaded; }
        }

        public void Awake()
        {
            Instance = this;
        }

        public abstract SerializedSaveType DeserializeJson(string saveAsJsonString);
        public abstract void OnGameReplacedWithServerBackup(MetaData meta, SerializedSaveType gameFromServer);
        public abstract void CreateNewGame();
        public abstract void SwitchUser();
        public abstract void ReConfirmPrivacy();
        public abstract void OnAfterSocialSignIn();

        /// <summary>
        /// Shows (or with HIDE_INFO hides) the info popup; a and b are details for the message.
        /// </summary>
        public abstract void ShowInfoPopup(InfoTypes type, string a = null, string b = null);
    }
}
