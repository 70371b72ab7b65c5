/*
 * Colours this object's own TextMeshPro text with normalColor while a bound bool is true, and with
 * a fail colour parsed from Definitions.FAIL_COLOR while it is false.
 */
using Slash.Unity.DataBind.Core.Presentation;
using Slash.Unity.DataBind.Foundation.Setters;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace IdleRocket
{
    public class TextColorSetter : SingleSetter<bool>
    {
        private TextMeshProUGUI text;
        private List<Transform> childs;

        public Color normalColor;
        private Color failColor;

        public void Awake()
        {
            base.Awake();
            // The text is taken from this same object in Awake, so it must carry a TextMeshProUGUI
            // before any value arrives.
            text = GetComponent<TextMeshProUGUI>();
            ColorUtility.TryParseHtmlString(Definitions.FAIL_COLOR, out failColor);
        }

        protected override void OnValueChanged(bool newValue)
        {
            if (newValue)
                text.color = normalColor;
            else
                text.color = failColor;
        }
    }
}
