/*
 * Stores game state on disk as one zipped text file with a salted hash beside it in a ".hash"
 * file, and keeps the previous pair as ".bak" and ".bak.hash". The text is four JSON sections
 * joined by "-=|=-": save model, logged transactions, inventory, and optional ident data. Loading
 * reads the file, checks the hash, unzips, splits and deserializes it. After any failure it
 * retries once on the backup. Transaction definitions come from Definitions.dat when it is
 * readable, otherwise from a bundled resource.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using UnityEngine; 	// global, make it available in every to avoid compile issues
namespace Melnovia
{
	public class LocalDataProvider : MonoBehaviour
	{
		private const string HashSalt = "SALT_PLACEHOLDER";

		// Use this for initialization
		public void Start()
		{

		}

#region Local_Provider

		private string getDefinitionsPath()
		{
			return Path.Combine (Application.persistentDataPath, "Definitions.dat");
		}

		private string getFullPath(string filename)
		{
			return Path.Combine (Application.persistentDataPath, filename);
		}

		/// <summary>
		/// Runs as a coroutine and yields single frames between stages. The callback runs exactly
		/// once: for the primary file when it loads without error, otherwise for the ".bak" attempt
		/// even if that attempt also fails, in which case the model fields are null. The inventory
		/// goes to the callback separately because DataModel.Items is not set here.
		/// </summary>
		private IEnumerator loadData<DataType>(string filename, Action<string, DataModel, Dictionary<string, InventoryItem>> callback)
		{

			string data = null;
			string hashData = null;
			System.Object model = null;
			List<Transaction> transactions = null;
			Dictionary<string, InventoryItem> inventory = null;
			IdentData identData = null;

			string error = null;
			string fullPath = getFullPath(filename);
			string hashPath = getFullPath(filename + ".hash");
			// A missing file leaves data null and error null, so it ends in "Error no data" below
			// and falls through to the backup.
			if (File.Exists(fullPath))
			{
				try
				{
					using (StreamReader sr = new StreamReader(fullPath))
					{
						data = sr.ReadToEnd();
					}

				}
				catch(Exception e)
				{
					error = "Error loading file: " + e.Message + ":" + filename;
					Debug.LogWarning(error);
					// Read failures delete both the file and its hash, so a broken pair is not
					// read again on the next load.
					if (File.Exists(fullPath)) File.Delete(fullPath);
					if (File.Exists(hashPath)) File.Delete(hashPath);

				}
				yield return 0;
				try
				{
					// A missing hash file throws here and removes the pair. A save without its
					// ".hash" file is therefore treated as unreadable.
					using (StreamReader sr = new StreamReader(hashPath))
					{
						hashData = sr.ReadToEnd();
					}
				}
				catch(Exception e)
				{
					error = "Error loading file: " + e.Message + ":" + filename;
					Debug.LogWarning(error);
					if (File.Exists(fullPath)) File.Delete(fullPath);
					if (File.Exists(hashPath)) File.Delete(hashPath);
				}

			}
			if (string.IsNullOrEmpty(error) && !string.IsNullOrEmpty(data))
			{
				yield return 0;
				string ourHash = SerializationHelper.Hash(data, HashSalt);
				// An empty computed hash counts as a mismatch. Unlike the other failures, a
				// mismatch does not delete the files; it only routes loading to the backup.
				if (string.IsNullOrEmpty(ourHash) || !ourHash.Equals(hashData))
				{
					error = "Error deserializing data: Hash doesn't match:" + filename;
					Debug.LogWarning(error);
				}
			}
			if (string.IsNullOrEmpty(error))
			{
				yield return 0;
				// Deserialize content into our data model via json
				if (!string.IsNullOrEmpty(data))
				{
					try
					{
						var alltext = SerializationHelper.Unzip(data);
						// At least three sections are required, or the index access throws and the
						// pair is deleted. The fourth section is optional because saveData appends
						// it only when identData is non-null.
						var splittext = alltext.Split(new string[] { "-=|=-" }, StringSplitOptions.None);
						var firsttext = splittext[0];
						var secondtext = splittext[1];
						var thirdtext = splittext[2];
						string fourthtext = null;
						if(splittext.Length > 3) 
						{
							fourthtext = splittext[3];
						}

						model = JsonConvert.DeserializeObject<DataType>(firsttext);
						transactions = JsonConvert.DeserializeObject<List<Transaction>>(secondtext);
						inventory = JsonConvert.DeserializeObject<Dictionary<string, InventoryItem>>(thirdtext);
						if(!string.IsNullOrEmpty(fourthtext))
						{
							identData = JsonConvert.DeserializeObject<IdentData>(fourthtext);
						}
					}
					catch(Exception e)
					{
						error = "Error deserializing data: " + e.Message + ":" + filename;
						Debug.LogWarning(error);
						if (File.Exists(fullPath)) File.Delete(fullPath);
						if (File.Exists(hashPath)) File.Delete(hashPath);
					}
				}
				else
				{
					error = "Error no data: " + filename;
					Debug.LogWarning(error);
				}
				
			}


			// Any filename ending in "bak" stops the retry, so the recursion goes at most one
			// level deep.
			if (string.IsNullOrEmpty(error) || filename.EndsWith("bak"))
			{
				var dataModel = new DataModel();
				dataModel.Savedata = model;
				dataModel.LoggedTransactions = transactions;
				dataModel.Base = identData;
				callback(error, dataModel, inventory);
			}
			else
			{
				// try again but with the backup file
				yield return loadData<DataType>(filename + ".bak", callback);
			}
		}

		/// <summary>
		/// Returns null on success or an error message. The hash is taken over the zipped text as
		/// written, which is the same text loadData hashes after reading.
		/// </summary>
		private string trySaveFile(string filename, string data)
		{
			string error = null;
			var hashcheck = SerializationHelper.Hash (data, HashSalt);

			var fullPath = getFullPath(filename);

			var hashPath = getFullPath(filename + ".hash");
			try
			{
				if (File.Exists(fullPath))
				{
					// The current pair is copied to backup before any overwrite. The hash goes to
					// fullPath + ".bak.hash", which is the path loadData builds for the backup's
					// hash.
					File.Copy (fullPath, fullPath + ".bak", true);
				}
				if(File.Exists(hashPath))
				{
					File.Copy (hashPath, fullPath + ".bak.hash", true);	
				}
				using (StreamWriter sw = new StreamWriter(fullPath))
				{
					sw.Write(data);
				}
				using (StreamWriter sw = new StreamWriter(hashPath))
				{
					sw.Write(hashcheck);
				}

			}
			catch (Exception e)
			{
				error = "Failed saving file: " + e.Message  + ", " + filename;
				Debug.LogWarning(error);
				// After a failed write only the primary pair is removed; the backup copied above
				// survives, so the next load falls back to it.
				if (File.Exists(fullPath)) File.Delete(fullPath);
				if (File.Exists(hashPath)) File.Delete(hashPath);
			}
			return error;
		}

		/// <summary>
		/// The callback receives the save error (null on success) and the zipped text that was
		/// written.
		/// </summary>
		private IEnumerator saveData(string filename, System.Object data, List<Transaction> transactions, Dictionary<string, InventoryItem> inventory, IdentData identData, Action<string, string> callback)
		{
			
			var jsonString = JsonConvert.SerializeObject(data);
			var transactionsJsonString = JsonConvert.SerializeObject(transactions);
			var inventoryJsonString = JsonConvert.SerializeObject(inventory);

			yield return 0;
			// loadData splits on this same token by position, so the section order must stay
			// model, transactions, inventory, ident.
			var finalJsonString = jsonString + "-=|=-" + transactionsJsonString + "-=|=-" + inventoryJsonString;

			if(identData != null) 
			{
				var identDataJsonString = JsonConvert.SerializeObject(identData);
				yield return 0;
				finalJsonString += "-=|=-" + identDataJsonString;
			}

			yield return SerializationHelper.Zip(finalJsonString, (zippedString) =>
			{
				var error = trySaveFile(filename, zippedString);
				callback(error, zippedString);
			});
			
		}

		/// <summary>
		/// Read errors on Definitions.dat are only logged; an empty or missing file also falls back
		/// to the resource. The resource name comes from a constants string with "[VERSION]"
		/// replaced by the definitions version number.
		/// </summary>
		private IEnumerator loadTransactionDefinitions(Action<Dictionary<string, TransactionDefinition>> callback)
		{

			// try default data if our save doesnt exist or is empty
			var definitionsPath =getDefinitionsPath();
			string data = null;
			if (File.Exists(definitionsPath))
			{
				try
				{
					using (StreamReader sr = new StreamReader(definitionsPath))
					{
						data = sr.ReadToEnd();
					}

				}
				catch(Exception ex)
				{
					Debug.LogWarning("Failed to load TransactionDefinitions " + ex.Message);
				}
			}
			yield return 0;
			if (string.IsNullOrEmpty(data)) {
				var resourceString = Constants.Instance.GetString (Constants.Type.FallbackTransactions);
				var resourceVersion = Constants.Instance.GetInt (Constants.Type.TransactionsVersion);
				resourceString = resourceString.Replace ("[VERSION]", resourceVersion.ToString ());
				TextAsset defaultDefinitions = Resources.Load<TextAsset> (resourceString);
				data = defaultDefinitions.text;
			}
			var model = JsonConvert.DeserializeObject<Dictionary<string, TransactionDefinition>>(data);
			callback(model);
		}

		// Load Model of specific type back from a json in persistantDataPath
		public void LoadData<DataType>(string filename, Action<string, DataModel, Dictionary<string, InventoryItem>> callback)
		{
			StartCoroutine(loadData<DataType>(filename, callback));
		}

		// Save some object as json to a local file
		public void SaveData(string filename, System.Object data, List<Transaction> transactions, Dictionary<string, InventoryItem> inventory, IdentData identData, Action<string, string> callback)
		{
			StartCoroutine(saveData(filename, data, transactions, inventory, identData, callback));
		}

		/// <summary>
		/// Builds the same layout as saveData in a single frame and returns the trySaveFile result
		/// directly instead of using a callback.
		/// </summary>
		public string SyncSaveData(string filename, System.Object data, List<Transaction> transactions, Dictionary<string, InventoryItem> inventory, IdentData identData)
		{
			var jsonString = JsonConvert.SerializeObject(data);
			var transactionsJsonString = JsonConvert.SerializeObject(transactions);
			var inventoryJsonString = JsonConvert.SerializeObject(inventory);

			var finalJsonString = jsonString + "-=|=-" + transactionsJsonString + "-=|=-" + inventoryJsonString;

			if(identData != null) 
			{
				var identDataJsonString = JsonConvert.SerializeObject(identData);
				finalJsonString += "-=|=-" + identDataJsonString;
			}

			var zippedString = SerializationHelper.SyncZip(finalJsonString);
			return trySaveFile(filename, zippedString);
		}

		// Load all available transactions
		public void LoadTransactionDefinitions(Action<Dictionary<string, TransactionDefinition>> callback)
		{
			StartCoroutine(loadTransactionDefinitions(callback));
		}

		private void deleteFile(string filename)
		{
			var fullPath = getFullPath(filename);

			if (File.Exists(fullPath))
			{
				File.Delete (fullPath);
			}
		}

		/// <summary>
		/// Removes all four files that make up one save: data, hash, backup and backup hash.
		/// </summary>
		public void DeleteLocalSave(string filename)
		{
			Debug.LogWarning("Deleting local savedata!");
			deleteFile (filename);
			deleteFile (filename + ".hash");
			deleteFile (filename + ".bak");
			deleteFile (filename + ".bak.hash");
		}

#endregion
	}
}
