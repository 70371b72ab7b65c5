using System;
using System.Linq;
using Lean;
using UnityEngine;

namespace Melnovia
{
    /// <summary>
    /// Privacy choice, privacy text, support mail and store page. The options are the transactions
    /// with the Privacy property: owning one is the consent the PRIVACY loading state waits for.
    /// </summary>
    public static class PrivacyHelper
    {
        const string PRIVACY_OPTION_KEY = "PrivacyOption";

        /// <summary>
        /// Stores the chosen option and buys its Privacy transaction unless it is owned. Null
        /// forgets the choice so it is asked again; the consent already owned stays.
        /// </summary>
        public static void SelectPrivacyOption(string option)
        {
            if (option == null)
            {
                PlayerPrefs.DeleteKey(PRIVACY_OPTION_KEY);
                return;
            }
            PlayerPrefs.SetString(PRIVACY_OPTION_KEY, option);

            var dataManager = MelnoviaMain.Instance.DataManager;
            if (dataManager.GetTransactionDefinitionsWithProperty("Privacy").Any(e => e.TransactionId.Equals(option)) && dataManager.GetItemAmount(option) == 0)
            {
                dataManager.ExecuteTransaction(option, true, false);
            }
        }

        /// <summary>
        /// The stored option, or an empty string before one is chosen.
        /// </summary>
        public static string GetPrivacyOption()
        {
            return PlayerPrefs.HasKey(PRIVACY_OPTION_KEY) ? PlayerPrefs.GetString(PRIVACY_OPTION_KEY) : string.Empty;
        }

        /// <summary>
        /// The translations of the first key and the count keys after it, one paragraph each.
        /// </summary>
        public static string BuildPrivacyString(string[] keys, int count)
        {
            return string.Join("\n\n", keys.Take(count + 1).Select(e => LeanLocalization.GetTranslationText(e)));
        }

        /// <summary>
        /// Opens a mail to the support address. A mail link cannot carry the attachment.
        /// </summary>
        public static void SendEmailToSupport(string subject, string body, object attachment)
        {
            Application.OpenURL("mailto:" + Constants.Instance.GetString(Constants.Type.SupportMail)
                + "?subject=" + Uri.EscapeDataString(subject ?? string.Empty) + "&body=" + Uri.EscapeDataString(body ?? string.Empty));
        }

        public static void OpenStorePage()
        {
            Application.OpenURL("market://details?id=" + Application.identifier);
        }
    }
}
