/*
 * Applies the language picked in a TMP dropdown. ChangeLanguage uses the dropdown index to pick
 * from the options' available-language list, stores both the index and the language, copies the
 * language into save data and passes it to the platform manager. The game context is read from the
 * holder on the first call and cached after that.
 */
using Melnovia;
using Slash.Unity.DataBind.Core.Presentation;
using Slash.Unity.DataBind.Foundation.Setters;
using TMPro;
using UnityEngine;


namespace IdleRocket
{
    public class LanguageDropdownSetter : MonoBehaviour
    {
        public TMP_Dropdown Dropdown;
        public ContextHolder GameContextHolder;

        private IdleRocketGameContext gameContext;

        public void ChangeLanguage()
        {
            if(gameContext == null)
            {
                gameContext = (IdleRocketGameContext)GameContextHolder.Context;
            }

            gameContext.Options.CurrentLanguageInAvailable = Dropdown.value;
            gameContext.Options.CurrentLanguage = gameContext.Options.AvailableLanguages[Dropdown.value];

            gameContext.Model.SaveData.Language = gameContext.Options.CurrentLanguage;

            MelnoviaMain.Instance.PlatformManager.SetLanguage(gameContext.Model.SaveData.Language);

        }
    }
}
