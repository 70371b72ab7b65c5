/*
 * Plain data for a buildable structure: price, crew limits, component types, unlock transaction,
 * display and resource ids, and event-structure and speed-line flags.
 */
using System;
using System.Collections.Generic;

namespace IdleRocket
{
    public class StructureDefinition
    {
        public double Price;
        public int MaxCrew;
        public List<Tuple<int,int>> CrewSlotUnlock;
        public List<string> ComponentTypes;
        public string UnlockTransaction;
        public string Type;
        public string StructureId;
        public string Icon;
        public string IdleAnim;
        public bool ShowSpeedLines;
        public bool IsEventStructure;
        public string Resource1;
        public string Resource2;
        public string StartResource;
    }
}
