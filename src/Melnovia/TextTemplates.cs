using TMPro;
using UnityEngine;

namespace Melnovia
{
    /// <summary>
    /// Text styles: the template of a type is the scene's text object named "TextTemplate" + type
    /// (for example "TextTemplateRegular"); None copies no style.
    /// </summary>
    public static class TextTemplates
    {
        private const string TEMPLATE_PREFIX = "TextTemplate";

        public enum TextTypes
        {
            Regular,
            None
        }

        public static bool IsTemplate(TextMeshProUGUI text)
        {
            return text.gameObject.name.StartsWith(TEMPLATE_PREFIX);
        }

        /// <summary>
        /// Null when the scene holds no template of that type.
        /// </summary>
        public static TextMeshProUGUI GetTemplateByType(TextTypes type)
        {
            var template = GameObject.Find(TEMPLATE_PREFIX + type);
            return template != null ? template.GetComponent<TextMeshProUGUI>() : null;
        }
    }
}
