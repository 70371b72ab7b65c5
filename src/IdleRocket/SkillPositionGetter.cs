/*
 * When a bound bool turns true, moves a shared tooltip (found by the name "SkillTooltip") to this
 * object's position. The position is first clamped so the tooltip stays inside the canvas, then
 * shifted by scaled offsets. It is also written into the SkillContext held on the same object.
 * When the bool turns false, the tooltip is parked far off-screen. FillTooltipInfo looks up the
 * tooltip and canvas lazily and caches their sizes multiplied by the current canvas scale factor,
 * so the clamp bounds use the same units as transform.position.
 */
using Slash.Unity.DataBind.Core.Presentation;
using Slash.Unity.DataBind.Foundation.Setters;
using UnityEngine;

namespace IdleRocket
{
    public class SkillPositionGetter : SingleSetter<bool>
    {

        float screenWidth;
        float screenHeight;
        float targetWidth;
        float targetHeight;

        public Transform Tooltip;

        public float VerticalOffset;
        public float HorziontalOffset;
        private SkillContext context;

        private void OnEnable()
        {
            base.OnEnable();
            if (Tooltip == null)
                FillTooltipInfo();
        }
        protected override void OnValueChanged(bool newValue)
        {
            if (newValue)
            {
                // Look everything up again if the tooltip is missing, is some other object, or the
                // sizes were never cached (screenWidth stays 0 until a lookup succeeds).
                if (Tooltip == null || Tooltip.name != "SkillTooltip" || screenWidth == 0)
                    FillTooltipInfo();

                var pos = transform.position;

                // The bounds keep half the tooltip's size between pos and each canvas edge; e.g. a
                // 1080-wide canvas and a 400-wide tooltip at scale 1 limit x to 200..880.
                var maxPosX = screenWidth - targetWidth / 2;
                var maxPosY = screenHeight - targetHeight / 2;
                var minPosX = targetWidth / 2;
                var minPosY = targetHeight / 2;
                // The offsets are added after clamping, so they can push the tooltip past the
                // bounds.
                pos.x = Mathf.Clamp(pos.x, minPosX, maxPosX) + Melnovia.DpCanvasScaler.CurrentScaleFactor * HorziontalOffset;
                pos.y = Mathf.Clamp(pos.y, minPosY, maxPosY) + Melnovia.DpCanvasScaler.CurrentScaleFactor * VerticalOffset;

                context = GetComponent<ContextHolder>().Context as SkillContext;
                context.Position = pos;
                Tooltip.transform.position = pos;
            }
            else
            {
                if (Tooltip == null)
                    FillTooltipInfo();
                if (Tooltip != null && Tooltip.name.Equals("SkillTooltip"))
                    Tooltip.transform.position = Vector3.one * 10000;
            }
        }

        private void FillTooltipInfo()
        {
            var temp = GameObject.Find("SkillTooltip");
            var canvas = GameObject.Find("Canvas");

            if (temp != null && canvas != null)
            {
                Tooltip = temp.transform;

                // All sizes are multiplied by the current scale factor so they compare directly
                // with world positions.
                targetWidth = Melnovia.DpCanvasScaler.CurrentScaleFactor * Tooltip.GetComponent<RectTransform>().rect.width;
                targetHeight = Melnovia.DpCanvasScaler.CurrentScaleFactor * Tooltip.GetComponent<RectTransform>().rect.height;
                screenWidth = Melnovia.DpCanvasScaler.CurrentScaleFactor * canvas.GetComponent<RectTransform>().rect.width;
                screenHeight = Melnovia.DpCanvasScaler.CurrentScaleFactor * canvas.GetComponent<RectTransform>().rect.height;

                if (Tooltip.name.Equals("SkillTooltip"))
                    Tooltip.transform.position = Vector3.one * 10000;
            }
        }
    }
}
