/*
 * Plain data holder for a background object's image names and duration values.
 */
using UnityEngine;

namespace IdleRocket
{
	public class BGObjectDefinition
	{
		public string[] Images;
		public double[] Durations;
	}
}
