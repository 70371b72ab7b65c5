using System;
using System.Collections.Generic;
using UnityEngine; 	// global, make it available in every to avoid compile issues
namespace Melnovia
{
	// Basica data for savedata
	public class DataModel
	{
		// DataModel of any derived game
		public IdentData Base;

		// all the possible transactions
		public Dictionary<string, TransactionDefinition> AvailableTransactions;

		/// <summary>
		/// Only set through Items, so every entry gets its Type filled from its key.
		/// </summary>
		private Dictionary<string, InventoryItem> _items;
		// How much of every item the user currently has
		public Dictionary<string, InventoryItem> Items
		{
			get
			{
				return _items;
			}
			// The key is copied into each item's Type because Type is JsonIgnore and comes back
			// null after loading; a null value here throws.
			set
			{
				foreach(KeyValuePair<string, InventoryItem> entry in value)
				{
					// Mutates the items passed in, so the caller's dictionary sees the new Type
					// values too.
					entry.Value.Type = entry.Key;
				}
				_items = value;
			}
		}
		// List of all transactions done by this user, used for local Inventory calculations
		public List<Transaction> LoggedTransactions;

		// The server can give us a list of transactions to update our inventory
		// Needed when we lost localdata
		public List<Transaction> TransactionsFromServer;

		// Not in save data, provided by derivation MelnoviaMain
		public System.Object Savedata;
	}
}
