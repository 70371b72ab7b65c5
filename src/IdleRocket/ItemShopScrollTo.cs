/*
 * Scrolls the item-shop content to a named section when the bound string changes. For "Pods" or
 * "InstantEvolve", it sets the content's anchored position to the content point minus the section
 * point, both in scroll-rect local space, with x forced to 0. Any other value resets the view to
 * top centre. Afterwards, canvases are rebuilt and the content object is toggled off and on, and
 * the computed position is written back after that refresh.
 */
using Slash.Unity.DataBind.Foundation.Setters;
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket
{
    public class ItemShopScrollTo : SingleSetter<string>
    {
        public ScrollRect ScrollRect;
        public RectTransform ContentPanel;
        public RectTransform PodPanel;
        public RectTransform InstantEvolvePanel;

        protected override void OnValueChanged(string newValue)
        {
            // Rebuilds the layout first so the panel positions read below are current.
            Canvas.ForceUpdateCanvases();

            switch (newValue)
            {
                case "Pods":
                    ContentPanel.anchoredPosition =
                    (Vector2)ScrollRect.transform.InverseTransformPoint(ContentPanel.position)
                    - (Vector2)ScrollRect.transform.InverseTransformPoint(PodPanel.position);

                    ContentPanel.anchoredPosition = new Vector2(0f, ContentPanel.anchoredPosition.y);

                    break;
                case "InstantEvolve":
                    ContentPanel.anchoredPosition =
                    (Vector2)ScrollRect.transform.InverseTransformPoint(ContentPanel.position)
                    - (Vector2)ScrollRect.transform.InverseTransformPoint(InstantEvolvePanel.position);

                    ContentPanel.anchoredPosition = new Vector2(0f, ContentPanel.anchoredPosition.y);

                    break;
                default:
                    ScrollRect.normalizedPosition = new Vector2(0.5f, 1f);
                    break;
            }

            var buffer = ContentPanel.anchoredPosition;

            Canvas.ForceUpdateCanvases();

            ContentPanel.gameObject.SetActive(false);
            ContentPanel.gameObject.SetActive(true);

            ContentPanel.anchoredPosition = buffer;
        }
    }
}
