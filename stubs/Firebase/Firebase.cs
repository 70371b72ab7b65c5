// Stand-in for the Firebase Unity SDK (Remote Config with its static API of SDK 6.x, and Cloud Messaging).
// Not the SDK: remote config never reaches a server and answers its defaults; messaging receives nothing
// and its topic calls do nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Firebase.RemoteConfig {
	public struct ConfigValue {
		public string StringValue { get; internal set; }

		public double DoubleValue {
			get { return double.Parse(this.StringValue, CultureInfo.InvariantCulture); }
		}

		public long LongValue {
			get { return long.Parse(this.StringValue, CultureInfo.InvariantCulture); }
		}

		public bool BooleanValue {
			get { return this.StringValue == "1" || string.Equals(this.StringValue, "true", StringComparison.OrdinalIgnoreCase); }
		}
	}

	public static class FirebaseRemoteConfig {
		private static readonly Dictionary<string, string> defaults = new Dictionary<string, string>();

		public static void SetDefaults(IDictionary<string, object> defaultValues) {
			defaults.Clear();
			foreach (KeyValuePair<string, object> entry in defaultValues) {
				defaults[entry.Key] = Convert.ToString(entry.Value, CultureInfo.InvariantCulture);
			}
		}

		public static Task FetchAsync(TimeSpan cacheExpiration) {
			return Task.CompletedTask;
		}

		/// <summary>Nothing was fetched, so there is nothing to activate.</summary>
		public static bool ActivateFetched() {
			return false;
		}

		public static ConfigValue GetValue(string key) {
			string value;
			defaults.TryGetValue(key, out value);
			return new ConfigValue { StringValue = value ?? string.Empty };
		}
	}
}

namespace Firebase.Messaging {
	public class FirebaseMessage {
		public string From { get; set; }
	}

	public class TokenReceivedEventArgs : EventArgs {
		public string Token { get; set; }
	}

	public class MessageReceivedEventArgs : EventArgs {
		public FirebaseMessage Message { get; set; }
	}

	public static class FirebaseMessaging {
		public static event EventHandler<TokenReceivedEventArgs> TokenReceived;
		public static event EventHandler<MessageReceivedEventArgs> MessageReceived;

		public static void Subscribe(string topic) {
		}

		public static void Unsubscribe(string topic) {
		}
	}
}
