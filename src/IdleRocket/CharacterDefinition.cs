/*
 * Plain data holder for a character's transaction id, skill names, icon and background.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IdleRocket
{
	public class CharacterDefinition
	{
		public string TransactionId;
		public List<string> Skills;
		public string Icon;
		public string Background;
	}
}
