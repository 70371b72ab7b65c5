/*
 * Rebuilds a TMP dropdown's option list whenever the bound string collection changes, passing each
 * entry through the localization lookup. It then selects the entry that the game context's options
 * mark as current. A null collection leaves the dropdown untouched. The game context is read from
 * GameContextHolder once, on the first non-null update, and cached.
 */
using Slash.Unity.DataBind.Core.Data;
using Slash.Unity.DataBind.Core.Presentation;
using Slash.Unity.DataBind.Foundation.Setters;
using TMPro;

namespace IdleRocket
{
	public class DropdownItemsSetter : ComponentSingleSetter<TMP_Dropdown, Collection<string>>
    {
        public ContextHolder GameContextHolder;

        private IdleRocketGameContext gameContext; 

        protected override void OnValueChanged(Collection<string> newValues)
        {
            if (newValues != null)
            {
                if (gameContext == null)
                {
                    gameContext = (IdleRocketGameContext)GameContextHolder.Context;
                }
                Target.options.Clear();
                foreach (string value in newValues)
                {
                    Target.options.Add(new TMP_Dropdown.OptionData(Lean.LeanLocalization.GetTranslationText(value, true)));
                }
                Target.value = gameContext.Options.CurrentLanguageInAvailable;
                // Redraws the caption even when the selected index did not change, since the
                // option texts may have.
                Target.RefreshShownValue();
            }
        }
    }
}
