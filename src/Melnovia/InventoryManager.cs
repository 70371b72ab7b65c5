using System;
using System.Collections.Generic;
using UnityEngine;
namespace Melnovia
{
	// Model used for how much of this item the user has
	public class InventoryItem
	{
		/// <summary>
		/// Not stored; DataModel.Items fills it from the dictionary key.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public string Type;
		public double LastUpdate;
		public int Amount;
	}

	// Model for definition of what we get or what it costs
	public class TransactionDefinition
	{
		public string TransactionId;
		public Dictionary<string, string> Properties = new Dictionary<string, string>(); // generic properties 1.0; 1.1

		public TransactionCost Cost;
		
		public TransactionResult Result;
		// can have multiple results for tutorial purposes
		public List<TransactionResult> Results;

		// can have Chance
		public List<TransactionRandomResult> RandomResults;
		public TransactionChangeOverTime ChangeOverTime;
		// tags can be used to filter transactions in tutorial for later usage of realtime generation
		public List<string> Tags;


		public TransactionDefinition() { }
		public class TransactionCost : InventoryItem
		{
			/// <summary>
			/// This Type hides the inherited, JSON-ignored Type, so the cost's type is serialized.
			/// </summary>
			public string Type;
			public TransactionCost()
			{
				// A cost is 1 unless the definition says otherwise.
				Amount = 1;
			}
			public int StartAmount;
		}
		public class TransactionResult : InventoryItem
		{
			/// <summary>
			/// Hides the inherited Type like TransactionCost, so the result's type is serialized.
			/// </summary>
			public string Type;
			public TransactionResult() { }
		}
		public class TransactionRandomResultEntry : TransactionResult
		{
			public float NormalizedChance;
			public float Chance;
			public TransactionRandomResultEntry() { }
		}
		public class TransactionRandomResult : TransactionResult
		{
			// real time generation examples
			public Dictionary<string, float> Tags;
			public List<TransactionRandomResultEntry> Chances;
			public TransactionRandomResult() { }
		}
		public class TransactionChangeOverTime
		{
			public int Amount;
			public int Timer;
			public int Min;
			/// <summary>
			/// Max defaults to int.MaxValue, so no upper limit applies unless one is set.
			/// </summary>
			public int Max = int.MaxValue;
		}
	}

	// Model for transaction to store on the server and keep local inventory updated, also useful for statistics
	public class Transaction
	{
		public Transaction() { }
		public Transaction(string transactionId, double  timestamp, long saveCount, string version, bool buy, bool consume, int amount)
		{
			TransactionId = transactionId;
			Timestamp = timestamp;
			SaveCount = saveCount;
			Amount = amount;
			DefinitionVersion = version;
			// Bit 0 is buy and bit 1 is consume; buy and consume together give Flags = 3.
			Flags = ((buy ? 1 : 0) << 0) + ((consume ? 1 : 0) << 1);
		}

		// ID of the transaction definition that was executed, so we know what it did and how much it cost
		public string TransactionId;
		public int Amount = 1;
		public double Timestamp;
		public long SaveCount;
		public string DefinitionVersion;
		public string Info;
		public int Flags = 0;

		public override string ToString() 
		{
			// Fields are joined with "-", so this string cannot be split back when an id or Info
			// contains "-".
			return TransactionId + "-" + Amount + "-" + Timestamp + "-" + SaveCount + "-" + DefinitionVersion + "-" + Flags + "-" + Info;
		}
	}
}
