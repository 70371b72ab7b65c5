/*
 * Places the shared item tooltip next to this shop item when the bound bool turns true, and parks
 * it off-screen when false. The tooltip is found by name, and the screen size comes from the root
 * RectTransform. Both the screen and tooltip sizes are multiplied by
 * DpCanvasScaler.CurrentScaleFactor before being compared with transform.position. The final
 * position is also stored on this item's ItemShopItemContext.
 */
using Melnovia;
using Slash.Unity.DataBind.Foundation.Setters;
using UnityEngine;

namespace IdleRocket
{
	public class ItemPositionGetter : SingleSetter<bool>
    {
        public Transform Tooltip;
        public float VerticalOffset;
        public float HorziontalOffset;

        private float screenWidth;
        private float screenHeight;
        private float targetWidth;
        private float targetHeight;
        private ItemShopItemContext context;

        protected override void OnValueChanged(bool newValue)
        {
            if (newValue)
            {
                // A tooltip named ItemTooltip is used as it is; any other tooltip is swapped for
                // it, and the screen size is read again (also while it is still unread).
                if (Tooltip == null || Tooltip.name != "ItemTooltip" || screenWidth == 0)
                {
                    FillTooltipInfo();
                }
                var rect = Tooltip.GetComponent<RectTransform>();
                targetWidth = DpCanvasScaler.CurrentScaleFactor * rect.rect.width;
                targetHeight = DpCanvasScaler.CurrentScaleFactor * rect.rect.height;
                var position = transform.position;
                // The tooltip's centre is clamped so the whole tooltip stays on screen. With a
                // screen 1080 wide and a tooltip 400 wide, x is kept within 200–880. The offsets
                // are added after clamping, so they can move it past those bounds.
                var right = screenWidth - targetWidth / 2;
                var top = screenHeight - targetHeight / 2;
                var left = targetWidth / 2;
                var bottom = targetHeight / 2;
                position.x = Mathf.Clamp(position.x, left, right)
                    + HorziontalOffset * DpCanvasScaler.CurrentScaleFactor;
                position.y = Mathf.Clamp(position.y, bottom, top)
                    + VerticalOffset * DpCanvasScaler.CurrentScaleFactor;
                context = (GetComponent<Slash.Unity.DataBind.Core.Presentation.ContextHolder>().Context as ItemShopItemContext);
                context.Position = position;
                Tooltip.transform.position = position;
                return;
            }
            if (Tooltip == null)
            {
                FillTooltipInfo();
            }
            if (Tooltip.name.Equals("ItemTooltip"))
            {
                // Moving it 10000 units away hides it without deactivating it. A tooltip with any
                // other name is left where it is.
                Tooltip.transform.position = Vector3.one * 10000f;
            }
        }

        private void FillTooltipInfo()
        {
            Tooltip = GameObject.Find("ItemTooltip").transform;
            screenWidth = DpCanvasScaler.CurrentScaleFactor * transform.root.GetComponent<RectTransform>().rect.width;
            screenHeight = DpCanvasScaler.CurrentScaleFactor * transform.root.GetComponent<RectTransform>().rect.height;
        }

    }
}
