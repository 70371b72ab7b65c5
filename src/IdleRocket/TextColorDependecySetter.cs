/*
 * Switches a referenced TextMeshPro text between two inspector colours as a bound bool changes:
 * green for true and white for false by default.
 */
using Slash.Unity.DataBind.Core.Presentation;
using Slash.Unity.DataBind.Foundation.Setters;
using TMPro;
using UnityEngine;

namespace IdleRocket
{
    public class TextColorDependecySetter : SingleSetter<bool>
    {
        public TextMeshProUGUI text;
        public Color TrueColor = Color.green;
        public Color FalseColor = Color.white;

        protected override void OnValueChanged(bool newValue)
        {
            if (newValue)
                text.color = TrueColor;
            else
                text.color = FalseColor;
        }
    }
}
