// Stand-in for the AWS Mobile SDK for Unity: Cognito Identity credentials and the Cognito Sync manager.
// Not the SDK: nobody signs in and there is no server. The identity is a locally made id, cached in
// PlayerPrefs; a dataset keeps its records in memory, and each sync fails, after a wait as long as a
// request timeout, on the main thread.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Amazon {
	public class RegionEndpoint {
		public static readonly RegionEndpoint USWest2 = new RegionEndpoint("us-west-2");

		private RegionEndpoint(string systemName) {
			this.SystemName = systemName;
		}

		public string SystemName { get; private set; }
	}

	public static class AWSConfigs {
		public enum HttpClientOption {
			UnityWebRequest
		}

		public static HttpClientOption HttpClient { get; set; }
	}

	/// <summary>Runs the SDK's callbacks on the main thread, from a component on the given object.</summary>
	public class UnityInitializer : MonoBehaviour {
		internal static UnityInitializer Instance { get; private set; }

		public static void AttachToGameObject(GameObject gameObject) {
			Instance = gameObject.GetComponent<UnityInitializer>() ?? gameObject.AddComponent<UnityInitializer>();
		}
	}
}

namespace Amazon.Runtime {
	public abstract class RefreshingAWSCredentials {
		/// <summary>No credentials are ever fetched, so none are cached.</summary>
		public virtual void ClearCredentials() {
		}
	}
}

namespace Amazon.CognitoIdentity {
	public class AmazonCognitoIdentityResult<T> {
		public T Response { get; internal set; }
	}

	public delegate void AmazonCognitoIdentityCallback<T>(AmazonCognitoIdentityResult<T> result);

	public class CognitoAWSCredentials : Amazon.Runtime.RefreshingAWSCredentials {
		public class IdentityChangedArgs : EventArgs {
			public string OldIdentityId { get; internal set; }
			public string NewIdentityId { get; internal set; }
		}

		private readonly string identityPoolId;
		private readonly RegionEndpoint region;

		public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region) {
			this.identityPoolId = identityPoolId;
			this.region = region;
		}

		public event EventHandler<IdentityChangedArgs> IdentityChangedEvent;

		private string CacheKey {
			get { return "CognitoIdentity:" + this.identityPoolId; }
		}

		public string GetCachedIdentityId() {
			return PlayerPrefs.HasKey(this.CacheKey) ? PlayerPrefs.GetString(this.CacheKey) : null;
		}

		public void CacheIdentityId(string identityId) {
			PlayerPrefs.SetString(this.CacheKey, identityId);
		}

		/// <summary>The cached id, else a new local one ("region:guid", as Cognito's ids look).</summary>
		public string GetIdentityId() {
			string identityId = this.GetCachedIdentityId();
			if (string.IsNullOrEmpty(identityId)) {
				identityId = this.region.SystemName + ":" + Guid.NewGuid();
				this.CacheIdentityId(identityId);
			}
			return identityId;
		}

		public void GetIdentityIdAsync(AmazonCognitoIdentityCallback<string> callback) {
			callback(new AmazonCognitoIdentityResult<string> { Response = this.GetIdentityId() });
		}
	}
}

namespace Amazon.CognitoSync {
	public class AmazonCognitoSyncConfig {
		public RegionEndpoint RegionEndpoint { get; set; }
	}
}

namespace Amazon.CognitoSync.SyncManager {
	public class CognitoSyncManager {
		public CognitoSyncManager(Amazon.CognitoIdentity.CognitoAWSCredentials credentials, AmazonCognitoSyncConfig config) {
		}

		public Dataset OpenOrCreateDataset(string datasetName) {
			return new Dataset();
		}
	}

	public class Record {
		public DateTime? LastModifiedDate { get; internal set; }
	}

	public class SyncConflict {
		public Record LocalRecord { get; internal set; }
		public Record RemoteRecord { get; internal set; }

		public Record ResolveWithLocalRecord() {
			return this.LocalRecord;
		}

		public Record ResolveWithRemoteRecord() {
			return this.RemoteRecord;
		}
	}

	public class SyncSuccessEventArgs : EventArgs {
		public List<Record> UpdatedRecords { get; internal set; }
	}

	public class SyncFailureEventArgs : EventArgs {
		public Exception Exception { get; internal set; }
	}

	public delegate bool SyncConflictDelegate(Dataset dataset, List<SyncConflict> conflicts);

	public class Dataset {
		/// <summary>Seconds a sync waits before it fails, as a request to an unreachable server would.</summary>
		private const float SyncTimeout = 30f;

		private readonly Dictionary<string, string> records = new Dictionary<string, string>();

		public event EventHandler<SyncSuccessEventArgs> OnSyncSuccess;
		public event EventHandler<SyncFailureEventArgs> OnSyncFailure;
		public SyncConflictDelegate OnSyncConflict;

		public string Get(string key) {
			string value;
			return this.records.TryGetValue(key, out value) ? value : null;
		}

		public void Put(string key, string value) {
			this.records[key] = value;
		}

		public void Remove(string key) {
			this.records.Remove(key);
		}

		public void SynchronizeAsync() {
			UnityInitializer.Instance.StartCoroutine(this.failSync());
		}

		/// <summary>No conflicts ever arise, so there is nothing to resolve.</summary>
		public void Resolve(List<Record> remoteRecords) {
		}

		private IEnumerator failSync() {
			yield return new WaitForSeconds(SyncTimeout);
			if (this.OnSyncFailure != null) {
				this.OnSyncFailure(this, new SyncFailureEventArgs { Exception = new Exception("Cognito Sync is not available: no server.") });
			}
		}
	}
}
