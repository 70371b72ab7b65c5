using System.Collections.Generic;
using UnityEngine;

namespace IdleRocket
{
	public class ComponentVisualsDefinition
	{
		public List<LayoutedPart> LayoutedParts = new List<LayoutedPart> ();

		public List<SubPart> SubParts = new List<SubPart> ();

		public int StartTier;

		/// <summary>
		/// Describes a part which appears in one or more tiers, and is used to define reference slots for SubParts
		/// </summary>
		public class LayoutedPart
		{
			public string Image;
			/// <summary>
			/// Named slot positions that a SubPart refers to through its AnchorSlot.
			/// </summary>
			public Dictionary<string, Vector3> Slots = new Dictionary<string, Vector3>();
		}

		public class SubPart
		{
			public string Image;
			public string AnchorSlot;
			/// <summary>
			/// Defaults to bottom centre of the image.
			/// </summary>
			public Vector2 Anchor = new Vector2 (0.5f, 0f);

			public string Effect;
			public string State;
		}
	}
}
