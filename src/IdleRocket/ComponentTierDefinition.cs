/*
 * Describes one component tier: named attribute values and per-level increases, unlock and base
 * prices, a level cap, and an unlock duration adjusted by remote config.
 */
using System.Collections.Generic;
using UnityEngine;
using Melnovia;

namespace IdleRocket
{
	public class ComponentTierDefinition
	{
		public Dictionary<string, double> Attributes = new Dictionary<string, double>();
		public Dictionary<string, double> LevelIncrease = new Dictionary<string, double>();

		public ComponentTierDefinition()
		{
		}

		public CurrencyDefinition UnlockCost;
		public CurrencyDefinition BasePrice;
		double originalUnlockDuration;

		public double UnlockDuration 
		{
			// Returns 0 when the remote NoTierVideos flag is set; otherwise stored values below 10
			// stay as stored unless above the remote maximum, and all others yield that maximum:
			// with maximum 30, 5 gives 5, 20 gives 30, 45 gives 30.
			get 
			{
				if (Constants.Instance.GetRemoteBool ("NoTierVideos"))
					return 0;
				double maxDuration = Constants.Instance.GetRemoteDouble ("UnlockDuration");
				if (originalUnlockDuration > maxDuration)
					return maxDuration;
				else if (originalUnlockDuration < 10) // any original config value below 10 is intended
					return originalUnlockDuration;
				else if (originalUnlockDuration < maxDuration)
					return maxDuration;
				else
					return originalUnlockDuration;
			}
			set
			{
				originalUnlockDuration = value;
			}
		}
		public int MaxLevel;
	}

	/// <summary>
	/// Pairs a currency type name with an amount.
	/// </summary>
	public class CurrencyDefinition
	{
		public double Amount;
		public string Type;
		public CurrencyDefinition(string type, double amount)
		{
			Type = type;
			Amount = amount;
		}
	}
}
