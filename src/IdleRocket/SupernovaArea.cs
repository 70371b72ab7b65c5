/*
 * Marks a UI rect with the structure type whose supernova area list it joins.
 */
using UnityEngine;

namespace IdleRocket
{
    public class SupernovaArea : MonoBehaviour
    {
        public bool IsRocketArea;
        public bool IsSpaceStationArea;
        public bool IsSpaceBaseArea;

    }
}
