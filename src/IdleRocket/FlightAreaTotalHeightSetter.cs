/*
 * Reports this RectTransform's height, read once in Awake, to the MapContext on the grandparent's
 * ContextHolder. Update keeps looking until that context is a MapContext and then writes the
 * height every frame; the frame that finds it writes nothing yet.
 */
using Slash.Unity.DataBind.Core.Presentation;
using UnityEngine;

namespace IdleRocket
{
	public class FlightAreaTotalHeightSetter : MonoBehaviour 
    {
        private MapContext map;
        private float height;

        public void Awake()
        {
            height = GetComponent<RectTransform>().rect.height;
        }

        public void Update()
        {
            if (map == null)
            {
                map = transform.parent.parent.GetComponent<ContextHolder>().Context as MapContext;
            }
            else
            {
                map.MapHeight = height;
            }
        }
    }
}
