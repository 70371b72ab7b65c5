/*
 * Hides a resource entry visually when none of its parts would be displayed. On each new
 * ResourceContext it calls Update(0) to refresh the context, then checks the icon, amount, name,
 * change and percent flags. It then recursively tints every TextMeshProUGUI and Image below this
 * transform, using either VisibleColor or a fully transparent colour. A null context counts as
 * nothing visible.
 */
using UnityEngine;
using Slash.Unity.DataBind.Foundation.Setters;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;

namespace IdleRocket
{
    public class ResourceContextEmptySetter : SingleSetter<ResourceContext>
    {
        public Color VisibleColor = Color.white;

        protected override void OnValueChanged(ResourceContext newValue)
        {
            bool hasSomethingVisible = false;

            var boolList = new List<bool>();

            if (newValue != null)
            {
                newValue.Update(0);

                boolList.Add(newValue.IconIsDisplayed);
                boolList.Add(newValue.AmountIsDisplayed);
                boolList.Add(newValue.NameIsDisplayed);
                boolList.Add(newValue.ChangeIsDisplayed);
                boolList.Add(newValue.PercentIsDisplayed);
            }

            foreach (bool check in boolList)
            {
                if (check)
                {
                    hasSomethingVisible = true;
                    break;
                }
            }

            if (hasSomethingVisible)
            {
                setActive(transform, VisibleColor);
            }
            else
            {
                setActive(transform, Color.clear);
            }
        }

        /// <summary>
        /// Recurses depth-first over all descendants, excluding this transform itself; objects stay
        /// active and only their colour changes.
        /// </summary>
        private void setActive(Transform current, Color color)
        {
            foreach (Transform child in current)
            {
                TextMeshProUGUI temp = child.GetComponent<TextMeshProUGUI>();
                if (temp != null)
                {
                    temp.color = color;
                }

                Image image = child.GetComponent<Image>();
                if (image != null)
                {
                    image.color = color;
                }

                setActive(child, color);
            }
        }
    }
}
