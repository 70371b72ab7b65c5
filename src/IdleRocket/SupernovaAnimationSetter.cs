/*
 * Places this object at a random point inside one of several child areas of a pool whenever a
 * bound bool turns true. The area list is chosen by the kind of structure model in the supernova
 * context: space base, space station or rocket. Start sorts the pool's children into three lists
 * by their SupernovaArea flags and caches each list's summed rect area. OnValueChanged then picks
 * an area with probability proportional to its size and a random offset within it. Areas are
 * gathered only once, in Start, and only if both the pool and the context exist then.
 */
using System.Collections.Generic;
using Slash.Unity.DataBind.Core.Presentation;
using Slash.Unity.DataBind.Foundation.Setters;
using UnityEngine;

namespace IdleRocket
{
    public class SupernovaAnimationSetter : SingleSetter<bool>
    {
        public GameObject SupernovaAreaPool;
        public ContextHolder supernovaContextHolder;

        [Range(0f,1f)]
        public float TestX;

        [Range(0f, 1f)]
        public float TestY;

        /// <summary>
        /// Pairs an area's rect with its cached width times height; the size is only refreshed when
        /// RecalcSize is called.
        /// </summary>
        private class SupernovaAreaInfo
        {
            public RectTransform area;
            public float size;

            public SupernovaAreaInfo(RectTransform area)
            {
                this.area = area;
                RecalcSize();
            }

            public void RecalcSize()
            {
                size = area.rect.size.x * area.rect.size.y;
            }
        }

        private List<SupernovaAreaInfo> rocketAreas = new List<SupernovaAreaInfo>();
        private List<SupernovaAreaInfo> spaceStationAreas = new List<SupernovaAreaInfo>();
        private List<SupernovaAreaInfo> spaceBaseAreas = new List<SupernovaAreaInfo>();

        private float rocketTotalArea;
        private float spaceStationTotalArea;
        private float spaceBaseTotalArea;

        private SupernovaContext supernovaContext;

        protected override void Start()
        {
            base.Start();

            if (supernovaContextHolder != null) {
                supernovaContext = supernovaContextHolder.Context as SupernovaContext;
            }

            if (SupernovaAreaPool != null && supernovaContext != null)
            {
                // A child with several flags joins only the first matching list, checked in the
                // order rocket, space station, space base; children without a SupernovaArea are
                // skipped.
                for (int i = 0;i < SupernovaAreaPool.transform.childCount; i++)
                {
                    var rt = SupernovaAreaPool.transform.GetChild(i) as RectTransform;
                    if (rt == null) continue;
                    var supernovaArea = rt.GetComponent<SupernovaArea>();
                    if (supernovaArea == null) continue;
                    if (supernovaArea.IsRocketArea)
                        rocketAreas.Add(new SupernovaAreaInfo(rt));
                    else if (supernovaArea.IsSpaceStationArea)
                        spaceStationAreas.Add(new SupernovaAreaInfo(rt));
                    else if (supernovaArea.IsSpaceBaseArea)
                        spaceBaseAreas.Add(new SupernovaAreaInfo(rt));
                }
 
                RecalcTotalArea();
            }
        }

        /// <summary>
        /// Sums start from zero so repeated calls don't accumulate.
        /// </summary>
        private void RecalcTotalArea()
        {
            rocketTotalArea = 0;
            spaceStationTotalArea = 0;
            spaceBaseTotalArea = 0;

            foreach (var area in rocketAreas)
            {
                rocketTotalArea += area.size;
            }

            foreach (var area in spaceStationAreas)
            {
                spaceStationTotalArea += area.size;
            }

            foreach (var area in spaceBaseAreas)
            {
                spaceBaseTotalArea += area.size;
            }
        }

        protected override void OnValueChanged(bool newValue)
        {
            if (!newValue) return;

            // The holder's context may change after Start, so it is read again whenever it differs
            // from the cached one.
            if (supernovaContextHolder != null && supernovaContextHolder.Context != supernovaContext) {
                supernovaContext = supernovaContextHolder.Context as SupernovaContext;
            }

            if (supernovaContext == null) {
                return;
            }

            List<SupernovaAreaInfo> areas = null;
            float totalArea = 0;

            // The model is tested as space base, then space station, then rocket; if none matches,
            // areas stays null and nothing moves.
            if (supernovaContext.GetStructureContext().Model as SpaceBaseModel != null)
            {
                areas = spaceBaseAreas;
                totalArea = Random.Range(0, spaceBaseTotalArea);
            }
            else if ((supernovaContext.GetStructureContext().Model as SpaceStationModel) != null)
            {
                areas = spaceStationAreas;
                totalArea = Random.Range(0, spaceStationTotalArea);
            }
            else if (supernovaContext.GetStructureContext().Model as RocketModel != null)
            {
                areas = rocketAreas;
                totalArea = Random.Range(0, rocketTotalArea);
            }

            if (areas == null) return;
            if (areas.Count == 0) return;

            // A uniform pick serves as the fallback if the loop below ends without the remainder
            // reaching zero.
            var areaNumber = Random.Range(0, areas.Count);
            RectTransform curArea = areas[areaNumber].area;

            // Weighted pick: with sizes 100 and 300 and a drawn value of 250, subtracting 100
            // leaves 150, then subtracting 300 leaves -150, so the second area is chosen; overall
            // it wins three times in four.
            for (int i = 0; i < areas.Count; i++)
            {
                totalArea -= areas[i].size;
                if (totalArea <= 0)
                {
                    curArea = areas[i].area;
                    break;
                }
            }

            var maxX = Melnovia.DpCanvasScaler.CurrentScaleFactor * transform.root.GetComponent<RectTransform>().rect.width;
            var maxY = Melnovia.DpCanvasScaler.CurrentScaleFactor * transform.root.GetComponent<RectTransform>().rect.height;

            // The offset runs from the area's position toward positive x and y, scaled by the
            // canvas factor to match world units.
            float posX = (curArea.transform.position.x + Random.Range(0, curArea.rect.width) * Melnovia.DpCanvasScaler.CurrentScaleFactor);
            float posY = (curArea.transform.position.y + Random.Range(0, curArea.rect.height) * Melnovia.DpCanvasScaler.CurrentScaleFactor);
            transform.position = new Vector3(posX, posY, transform.position.z); 
        }
    }
}
