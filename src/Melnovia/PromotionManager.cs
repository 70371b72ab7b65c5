/*
 * Chooses which promotion is running for a save and records promotions in the save's
 * PastPromotions, a map from promo name to end time on the save's LastUpdateTime clock.
 * Definitions come from remote constants: "PromoDefinitions" lists keys separated by commas, and
 * each key's value lists entries in the form start-end-name-flags. The parsed list is cached until
 * the constants version changes. GetCurrentPromo returns the promo that is still running.
 * Otherwise it starts the first eligible definition in list order and stores its end time.
 * ConsumePromo ends a promo early.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace Melnovia
{
	public class PromotionManager : MonoBehaviour
	{
		/// <summary>
		/// Bit values are read from the decimal fourth field; for example, "5" means OnlyOnce plus
		/// IsUserTime.
		/// </summary>
		private enum PromoFlags
		{
			OnlyOnce = 0x1,
			EndIsDuration = 0x2,
			IsUserTime = 0x4,
			IsNetworkTime = 0x8,
			IsTimeSinceLastPromo = 0x10,
			OnlyWillSpend = 0x20,
			OnlyWillChurn = 0x40,
			OnlyNeverPaid = 0x80,
			OnlyPaid = 0x100,
			Min3d = 0x200,
			Min7d = 0x400,
			Duration15Min = 0x800,
		}

		private class PromoDefinition
		{
			public string PromoName;
			public double PromoStart;
			public double PromoEnd;
			public ulong Flags;

			public bool FlagOnlyOnce { get { return (Flags & (ulong)PromoFlags.OnlyOnce) != 0; } }
			public bool FlagEndIsDuration { get { return (Flags & (ulong)PromoFlags.EndIsDuration) != 0; } }
			public bool FlagIsUserTime { get { return (Flags & (ulong)PromoFlags.IsUserTime) != 0; } }
			public bool FlagIsNetworkTime { get { return (Flags & (ulong)PromoFlags.IsNetworkTime) != 0; } }
			public bool FlagIsTimeSinceLastPromo { get { return (Flags & (ulong)PromoFlags.IsTimeSinceLastPromo) != 0; } }
			public bool FlagOnlyWillSpend { get { return (Flags & (ulong)PromoFlags.OnlyWillSpend) != 0; } }
			public bool FlagOnlyWillChurn { get { return (Flags & (ulong)PromoFlags.OnlyWillChurn) != 0; } }
			public bool FlagOnlyNeverPaid { get { return (Flags & (ulong)PromoFlags.OnlyNeverPaid) != 0; } }
			public bool FlagOnlyPaid { get { return (Flags & (ulong)PromoFlags.OnlyPaid) != 0; } }
			public bool FlagMin3d { get { return (Flags & (ulong)PromoFlags.Min3d) != 0; } }
			public bool FlagMin7d { get { return (Flags & (ulong)PromoFlags.Min7d) != 0; } }
			public bool FlagDuration15Min { get { return (Flags & (ulong)PromoFlags.Duration15Min) != 0; } }
		}

		private static readonly string[] EMPTY_ARRAY = new string[0];

		private List<PromoDefinition> userPromos;
		private int constantsVersion = -1;

		/// <summary>
		/// Splitting on '-' means names cannot contain '-'. Fewer than four parts or non-numeric
		/// fields throw. Unless the network-time flag is set, start and end are given in minutes
		/// and converted to seconds. Example: "10-30-PromoA-4" gives start 600 and end 1800 with
		/// IsUserTime.
		/// </summary>
		private PromoDefinition createDefinitionFromString(string promoString)
		{
			var parts = promoString.Split(new char[] {'-'});
			var promoName = parts[2];
			var flags = ulong.Parse(parts[3]);
			var def = new PromoDefinition();
			def.PromoName = promoName;
			def.Flags = flags;
			var start = double.Parse(parts[0]);
			var end = double.Parse(parts[1]);
			// if we use user time, we want store minutes, since saved only every x minutes
			// otherwise we want seconds
			if(!def.FlagIsNetworkTime)
			{
				start *= 60.0;
				end *= 60.0;
			}
			def.PromoStart = start;
			def.PromoEnd = end;
			return def;
		}

		/// <summary>
		/// List order is priority order, because GetCurrentPromo starts the first eligible entry.
		/// </summary>
		private List<PromoDefinition> getPromos()
		{
			// cache the promos, but clear if constants change (update)
			var constantsVersion = Constants.Instance.Version;
			if (userPromos == null || this.constantsVersion != constantsVersion)
			{
				userPromos = new List<PromoDefinition>();
				var promoDefs = Constants.Instance.GetRemoteString("PromoDefinitions", includeBundle:true);
				var promos = string.IsNullOrEmpty(promoDefs) ? EMPTY_ARRAY : promoDefs.Split(new char[] {','});
				foreach (var promoDef in promos)
				{
					// A listed key with no value contributes no definitions.
					var promoString = Constants.Instance.GetRemoteString(promoDef, includeBundle:true) ?? string.Empty;
					var defs = string.IsNullOrEmpty(promoString) ? EMPTY_ARRAY : promoString.Split(new char[] {','});
					for (var i = 0; i < defs.Length; i++)
					{
						var def = createDefinitionFromString(defs[i]);
						userPromos.Add(def);
					}
				}
				this.constantsVersion = constantsVersion;
			}
			return userPromos;
		}

		/// <summary>
		/// Picks the stored entry with the largest end time whose name is still an available
		/// transaction, optionally limited to definitions that have promoProperty. On ties the
		/// earlier entry wins because of the &lt;= comparison. Returns null when nothing qualifies.
		/// </summary>
		private KeyValuePair<string, double>? getlastPromo(SerializedSaveType saveType, string promoProperty = null)
		{
			KeyValuePair<string, double>? lastPromo = null;
			foreach (var item in saveType.PastPromotions)
			{
				if (!MelnoviaMain.Instance.DataManager.CurrentData.AvailableTransactions.ContainsKey(item.Key))
				{
					continue;
				}
				if (lastPromo.HasValue && item.Value <= lastPromo.Value.Value)
				{
					continue;
				}
				if (!string.IsNullOrEmpty(promoProperty))
				{
					var definition = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(item.Key);
					if (!definition.Properties.ContainsKey(promoProperty))
					{
						continue;
					}
				}
				lastPromo = item;
			}
			return lastPromo;
		}

		/// <summary>
		/// Returns 0 when no qualifying promo exists, so a time-since-last-promo gap is measured
		/// from zero.
		/// </summary>
		private double getEndOfLastPromo(SerializedSaveType saveType)
		{
			if (saveType.PastPromotions.Count > 0)
			{
				var lastPromo = getlastPromo(saveType);
				return lastPromo.HasValue ? lastPromo.Value.Value : 0.0;
			}
			else
			{
				return 0.0;
			}
		}

		private long nowToUnixTime()
		{
			var epoch = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
			return Convert.ToInt64((DateTime.UtcNow - epoch).TotalSeconds);
		}

		// check if the promo should be displayed given the savetype
		// return 0 if not, otherwise return duration
		private double shouldShowPromo(SerializedSaveType saveType, PromoDefinition def)
		{
			if (!MelnoviaMain.Instance.DataManager.CurrentData.AvailableTransactions.ContainsKey(def.PromoName))
			{
				return 0.0;
			}
			if (def.FlagOnlyOnce && saveType.PastPromotions.ContainsKey(def.PromoName))
			{
				return 0.0;
			}
			if (def.FlagOnlyNeverPaid && MelnoviaMain.Instance.DataManager.GetItemAmount("RLM", 0, 0) != 0)
			{
				return 0.0;
			}
			if (def.FlagOnlyPaid && MelnoviaMain.Instance.DataManager.GetItemAmount("RLM", 0, 0) == 0)
			{
				return 0.0;
			}
			if (def.FlagMin3d && saveType.LastUpdateTime < 3 * 24 * 60 * 60)
			{
				return 0.0;
			}
			if (def.FlagMin7d && saveType.LastUpdateTime < 7 * 24 * 60 * 60)
			{
				return 0.0;
			}
			if (def.FlagIsTimeSinceLastPromo && this.getEndOfLastPromo(saveType) + def.PromoStart > saveType.LastUpdateTime)
			{
				return 0.0;
			}
			if (def.FlagOnlyWillSpend && !Constants.Instance.GetRemoteBool("WillSpend", includeBundle:true))
			{
				return 0.0;
			}
			if (def.FlagOnlyWillChurn && !Constants.Instance.GetRemoteBool("WillChurn", includeBundle:true))
			{
				return 0.0;
			}
			// The result is a duration. With start 600 and end 1800 at time 1000 it returns 800.
			// With EndIsDuration it returns 1800. Past the end the result is negative, and the
			// caller rejects anything that is not positive.
			if (def.FlagIsUserTime)
			{
				if (saveType.LastUpdateTime < def.PromoStart)
				{
					return 0.0;
				}
				if (def.FlagEndIsDuration)
				{
					return def.PromoEnd;
				}
				if (def.FlagDuration15Min)
				{
					return 900.0;
				}
				return def.PromoEnd - saveType.LastUpdateTime;
			}
			// Network-time start and end are absolute Unix seconds, compared against the current
			// UTC time without any minute scaling.
			if (def.FlagIsNetworkTime)
			{
				var now = nowToUnixTime();
				if (def.PromoStart > now || def.PromoEnd < now)
				{
					return 0.0;
				}
				if (def.FlagDuration15Min)
				{
					return 900.0;
				}
				return def.PromoEnd - now;
			}
			// A definition with neither time flag is never shown.
			return 0.0;
		}

		/// <summary>
		/// Runs the transaction only when it is defined and the player currently holds more than
		/// zero of that item.
		/// </summary>
		private void deactivatePromoEffects()
		{
			if (MelnoviaMain.Instance.DataManager.CurrentData.AvailableTransactions.ContainsKey("DeactivatePromoEffects") &&
			    MelnoviaMain.Instance.DataManager.GetItemAmount("DeactivatePromoEffects", 0, 0) > 0)
			{
				MelnoviaMain.Instance.DataManager.ExecuteTransaction("DeactivatePromoEffects", false, true, 1);
			}
		}

		/// <summary>
		/// The end time is recorded before any transaction runs. Only definitions marked as promo
		/// effect, event or event announcement execute their transaction when started.
		/// </summary>
		private string startPromo(SerializedSaveType saveType, string promoName, double endTime, string promoProperty)
		{
			var transaction = MelnoviaMain.Instance.DataManager.CurrentData.AvailableTransactions.ContainsKey(promoName);
			if (!transaction)
			{
				return null;
			}
			deactivatePromoEffects();
			saveType.PastPromotions[promoName] = endTime;
			Tracking.TrackEvent("StartPromo" + promoName);
			var definition = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(promoName);
			if (definition.Properties != null &&
				(definition.Properties.ContainsKey("IsPromoEffect") || 
				 definition.Properties.ContainsKey("IsEvent") || 
				 definition.Properties.ContainsKey("IsEventAnnouncement")))
			{
				MelnoviaMain.Instance.DataManager.ExecuteTransaction(promoName, true, true, 1);
			}
			if (string.IsNullOrEmpty(promoProperty) || (definition.Properties != null && definition.Properties.ContainsKey(promoProperty)))
			{
				return promoName;
			}
			return null;
		}

		/// <summary>
		/// A stored promo counts as running while its end is after LastUpdateTime; for example, an
		/// end of 2000 at a time of 1500 returns that name. Otherwise this call may start a promo
		/// and write to the save. When nothing starts and the filter is empty or "IsPromoEffect",
		/// active promo effects are deactivated.
		/// </summary>
		public string GetCurrentPromo(SerializedSaveType saveType, string promoProperty)
		{
			var lastPromo = getlastPromo(saveType, promoProperty);
			if (lastPromo != null)
			{
				if (lastPromo.Value.Value - saveType.LastUpdateTime > 0)
				{
					return lastPromo.Value.Key;
				}
			}
			var promos = getPromos();
			for (var i = 0; i < promos.Count; i++)
			{
				var promo = promos[i];
				var duration = shouldShowPromo(saveType, promo);
				// The indexer cannot miss here, because shouldShowPromo has already returned 0 for
				// names that are not available transactions.
				if (duration > 0 && (string.IsNullOrEmpty(promoProperty) || MelnoviaMain.Instance.DataManager.CurrentData.AvailableTransactions[promo.PromoName].Properties.ContainsKey(promoProperty)))
				{
					Debug.Log("Start promo " + promo.PromoName + " with duration " + duration);
					// The end time is stored on the save clock as LastUpdateTime plus the
					// duration.
					return startPromo(saveType, promo.PromoName, saveType.LastUpdateTime + duration, promoProperty);
				}
			}
			if (string.IsNullOrEmpty(promoProperty) || promoProperty.Equals("IsPromoEffect"))
			{
				deactivatePromoEffects();
			}
			return null;
		}

		public void ConsumePromo(SerializedSaveType saveType, string promoName, bool inactiveToo = false)
		{
			// we get saved every x minutes, but when we consume a promo, we 
			// want to set the amounts to the save state, so its activated and hten switches
			// to the next promotion at the NEXT savestamp NOT in 5 minutes
			// otherwise there could be a time where promotions arent ready
			if (!inactiveToo && GetRemainingPromoTime(saveType, promoName) <= 0.0)
			{
				return;
			}
			Tracking.TrackEvent("ConsumePromo" + promoName);
			// Setting the end to the current time makes the remaining time 0 and fails the running
			// check, so the next GetCurrentPromo call can start another promo. inactiveToo skips
			// the check that the promo is still active.
			saveType.PastPromotions[promoName] = saveType.LastUpdateTime;
		}

		public bool HadPromo(SerializedSaveType saveType, string promoName)
		{
			return saveType.PastPromotions.ContainsKey(promoName);
		}

		/// <summary>
		/// An empty name measures the most recent promo of any name. For example, an end of 2000 at
		/// a time of 1500 returns 500. Ended or unknown promos return 0.
		/// </summary>
		public double GetRemainingPromoTime(SerializedSaveType saveType, string promoName)
		{
			double endPromoTime = 0;
			if (string.IsNullOrEmpty(promoName))
			{
				endPromoTime = getEndOfLastPromo(saveType);
			}
			else if (saveType.PastPromotions.ContainsKey(promoName))
			{
				endPromoTime = saveType.PastPromotions[promoName];
			}
			if (endPromoTime > saveType.LastUpdateTime)
			{
				return endPromoTime - saveType.LastUpdateTime;
			}
			return 0;
		}

		/// <summary>
		/// Repeats the gates from shouldShowPromo, so changes to one should be mirrored in the
		/// other. Returns the wait before start, or 0 when the promo is blocked or already
		/// startable. Unlike shouldShowPromo, it does not check that the name is an available
		/// transaction. Later entries with the same name are checked only when an earlier one
		/// returns nothing.
		/// </summary>
		public double GetTimeToPromoStart(SerializedSaveType saveType, string promoName)
		{
			var promos = getPromos();
			for (var i = 0; i < promos.Count; i++)
			{
				var promo = promos[i];
				if (!promo.PromoName.Equals(promoName))
				{
					continue;
				}
				if (promo.FlagOnlyOnce && saveType.PastPromotions.ContainsKey(promo.PromoName))
				{
					return 0;
				}
				if (promo.FlagOnlyNeverPaid && MelnoviaMain.Instance.DataManager.GetItemAmount("RLM", 0, 0) != 0)
				{
					return 0.0;
				}
				if (promo.FlagOnlyPaid && MelnoviaMain.Instance.DataManager.GetItemAmount("RLM", 0, 0) == 0)
				{
					return 0.0;
				}
				if (promo.FlagMin3d && saveType.LastUpdateTime < 3 * 24 * 60 * 60)
				{
					return 0.0;
				}
				if (promo.FlagMin7d && saveType.LastUpdateTime < 7 * 24 * 60 * 60)
				{
					return 0.0;
				}
				if (promo.FlagIsTimeSinceLastPromo && this.getEndOfLastPromo(saveType) + promo.PromoStart > saveType.LastUpdateTime)
				{
					return 0.0;
				}
				if (promo.FlagOnlyWillSpend && !Constants.Instance.GetRemoteBool("WillSpend", includeBundle:true))
				{
					return 0.0;
				}
				if (promo.FlagOnlyWillChurn && !Constants.Instance.GetRemoteBool("WillChurn", includeBundle:true))
				{
					return 0.0;
				}
				if (promo.FlagIsUserTime && saveType.LastUpdateTime < promo.PromoStart)
				{
					return promo.PromoStart - saveType.LastUpdateTime;
				}
				if (promo.FlagIsNetworkTime)
				{
					var now = nowToUnixTime();
					if (now < promo.PromoStart)
					{
						return promo.PromoStart - now;
					}
				}
			}
			return 0.0;
		}
	}
}
