/*
 * Every frame, copies this RectTransform's current height into the FlashUpgradeMapContext on the
 * same object. The context is fetched each frame, so a replaced context gets the height on the
 * next frame.
 */
using Slash.Unity.DataBind.Core.Presentation;
using UnityEngine;

namespace IdleRocket
{
	public class FlashingAreaHeightSetter : MonoBehaviour
    {
        private FlashUpgradeMapContext map;
        private RectTransform rect;
        
        public void Awake()
        {
            rect = GetComponent<RectTransform>();
        }


        public void Update()
        {
            map = transform.GetComponent<ContextHolder>().Context as FlashUpgradeMapContext;
            map.MapUiHeight = rect.rect.height;
        }
    }
}
