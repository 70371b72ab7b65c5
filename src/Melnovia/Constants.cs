/*
 * Holds configuration read from a bundled JSON resource named "Consts" and layers Firebase Remote
 * Config and PlayerPrefs over it. The lazily created singleton parses the file once.
 * RefreshRemoteConfig installs that dictionary as remote defaults, fetches and activates values,
 * and sets Ready once the attempt ends, whether it succeeded or not. The typed Get methods read
 * only the bundled values. The GetRemote methods resolve a value first from PlayerPrefs, then from
 * remote config, then from the bundle, and can pin the result in PlayerPrefs and report it as a
 * tracking event.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Firebase.RemoteConfig;
using Newtonsoft.Json;
using UnityEngine;

namespace Melnovia
{
    public class Constants
    {
        private static Constants instance;

        public enum Type
        {
            Version,
            HiddenVersion,
            GamePrefix,
            UseCloudSave,
            AndroidAdsAppKey,
            IOSAdsAppKey,
            SupportMail,
            IOSAppId,
            FallbackTransactions,
            TransactionsVersion,
            RemoteMinTransactionsVersion,
            Languages
        };

        /// <summary>
        /// Set only after a fetch has been activated. Until then the GetRemote methods fall back to
        /// the bundle, and trackConfigSetEvent sends nothing.
        /// </summary>
        private bool remoteConfigInitialized;

        /// <summary>
        /// Passed to FetchAsync as the cache expiration, so a refresh sooner than 15 minutes after
        /// the last fetch can be served from the cache.
        /// </summary>
        private static readonly TimeSpan REFRESH_TIME = new TimeSpan(0, 15, 0);

        private Constants()
        {
            this.Ready = false;

            var constFile = Resources.Load<TextAsset>("Consts");
            this.constDic = JsonConvert.DeserializeObject<Dictionary<string, object>>(constFile.text);

            // When no remote minimum is bundled, it defaults to the local TransactionsVersion.
            // Then IsOutdated stays false unless remote config supplies a higher one.
            if (constDic.ContainsKey(Type.TransactionsVersion.ToString()))
            {
                if (!constDic.ContainsKey(Type.RemoteMinTransactionsVersion.ToString()))
                {
                    constDic[Type.RemoteMinTransactionsVersion.ToString()] = constDic[Type.TransactionsVersion.ToString()];
                }
            }
        }

        public bool Ready { get; private set; }

        public int Version
        {
            // Raised by one after every successful fetch, so a reader can compare it with an
            // earlier value to see that new remote values arrived.
            get; private set;
        }

        /// <summary>
        /// Counts as outdated until the first refresh ends. Example: bundled version 12 and remote
        /// minimum 14 give true. With no remote value, both read 12 and give false.
        /// </summary>
        public bool IsOutdated
        {
            get
            {
                if (!this.Ready)
                {
                    return true;
                }

                var localVersion = this.GetInt(Type.TransactionsVersion);
                // newUser true skips any PlayerPrefs copy and reads remote config, or the bundle
                // when remote config is empty. sendEvent false keeps the value from being stored
                // or tracked.
                var minVersion = this.GetRemoteLong(Type.RemoteMinTransactionsVersion.ToString(), true, false);
                return minVersion > localVersion;
            }
        }

        private Dictionary<string, object> constDic = new Dictionary<string, object>();

        public static Constants Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Constants();
                }
                return instance;
            }
        }

        public void RefreshRemoteConfig()
        {
            Debug.Log("RefreshRemoteConfig...");

            TimeSpan cacheExpiration = REFRESH_TIME;

            try
            {
                if (Firebase.FirebaseReady)
                {
                    FirebaseRemoteConfig.SetDefaults(this.constDic);
                    var configFetchTask = FirebaseRemoteConfig.FetchAsync(cacheExpiration);
                    // Ready is set after the try/catch, so a failed or crashing fetch still
                    // releases anything that waits for it.
                    configFetchTask.ContinueWith((task) => {
                        try
                        {
                            if (task.IsCompleted && !task.IsFaulted)
                            {
                                FirebaseRemoteConfig.ActivateFetched();
                                this.remoteConfigInitialized = true;
                                Debug.Log("Constants fetched!");
                                this.Version++;
                                if (!this.Ready)
                                {
                                    // Only the first successful fetch, the one that arrives before
                                    // Ready was set, sends this event.
                                    Tracking.TrackEvent("RemoteConfigActive");
                                }
                            } else
                            {
                                Debug.Log("Constants fetch failed!");
                            }
                        } catch (Exception e)
                        {
                            Debug.LogError("Fetch Task crash: " + e);
                        }
                        this.Ready = true;
                    });
                }
                else
                {
                    this.Ready = true;
                }
            } catch (Exception e)
            {
                Debug.LogError("Remote Config failed: " + e);
                this.Ready = true;
            }
        }

        /// <summary>
        /// Returns the bundled value as text, or null for a missing key. The parsing getters below
        /// then throw, so they need the key to exist in the JSON file.
        /// </summary>
        private string Get(Type t)
        {
            var str = t.ToString();
            if (constDic.ContainsKey(str))
            {
                return constDic[str].ToString();
            } else
            {
                return null;
            }
        }

        public int GetInt(Type t)
        {
            return Int32.Parse(this.Get(t));
        }

        public bool GetBool(Type t)
        {
            return Boolean.Parse(this.Get(t));
        }

        public double GetDouble(Type t)
        {
            return Double.Parse(this.Get(t));
        }

        public float GetFloat(Type t)
        {
            return float.Parse(this.Get(t));
        }

        public string GetString(Type t)
        {
            return this.Get(t);
        }

        /// <summary>
        /// The event is named after the parameter with "Set" appended and carries the chosen value
        /// as "Variant".
        /// </summary>
        void trackConfigSetEvent(string param, string v)
        {
            if (!this.remoteConfigInitialized)
            {
                return;
            }

            var properties = new Dictionary<string, object>();
            properties["Variant"] = v;
            Tracking.TrackEvent(param + "Set", properties);
        }

        /// <summary>
        /// Example: the first call with newUser true picks the remote value, stores it in
        /// PlayerPrefs and tracks it. A later call with newUser false returns that stored value
        /// even after remote config changes. Without newUser, includeBundle lets remote config
        /// override the bundle when nothing is stored, without storing anything.
        /// </summary>
        public string GetRemoteString(string param, bool newUser = false, bool sendEvent = true, bool includeBundle = false)
        {
            if (!newUser && PlayerPrefs.HasKey(param))
            {
                return PlayerPrefs.GetString(param);
            }

            string ret;

            // An empty remote string counts as missing, so the bundled value is used instead.
            if ((newUser || includeBundle) && this.remoteConfigInitialized && !String.IsNullOrEmpty(FirebaseRemoteConfig.GetValue(param).StringValue))
            {
                ret = FirebaseRemoteConfig.GetValue(param).StringValue;
            } else
            {
                // A key missing from both sources gives null here, 0 or false in the typed
                // variants.
                ret = constDic.ContainsKey(param) ? constDic[param].ToString() : null;
            }

            if (newUser && sendEvent)
            {
                PlayerPrefs.SetString(param, ret);
                this.trackConfigSetEvent(param, ret);
            }

            return ret;
        }

        public double GetRemoteDouble(string param, bool newUser = false, bool sendEvent = true, bool includeBundle = false)
        {
            if (!newUser && PlayerPrefs.HasKey(param))
            {
                // Stored values are always written as text with ToString, so each variant parses
                // the string back into its own type.
                return Double.Parse(PlayerPrefs.GetString(param));
            }

            double ret;

            if ((newUser || includeBundle) && this.remoteConfigInitialized && !String.IsNullOrEmpty(FirebaseRemoteConfig.GetValue(param).StringValue))
            {
                ret = FirebaseRemoteConfig.GetValue(param).DoubleValue;
            }
            else
            {
                ret = constDic.ContainsKey(param) ? Double.Parse(constDic[param].ToString()) : 0.0;
            }

            if (newUser && sendEvent)
            {
                PlayerPrefs.SetString(param, ret.ToString());
                this.trackConfigSetEvent(param, ret.ToString());
            }

            return ret;
        }

        public long GetRemoteLong(string param, bool newUser = false, bool sendEvent = true, bool includeBundle = false)
        {
            if (!newUser && PlayerPrefs.HasKey(param))
            {
                return Int64.Parse(PlayerPrefs.GetString(param));
            }

            long ret;

            if ((newUser || includeBundle) && this.remoteConfigInitialized && !String.IsNullOrEmpty(FirebaseRemoteConfig.GetValue(param).StringValue))
            {
                ret = FirebaseRemoteConfig.GetValue(param).LongValue;
            }
            else
            {
                ret = constDic.ContainsKey(param) ? Int64.Parse(constDic[param].ToString()) : 0;
            }

            if (newUser && sendEvent)
            {
                PlayerPrefs.SetString(param, ret.ToString());
                this.trackConfigSetEvent(param, ret.ToString());
            }

            return ret;
        }

        public bool GetRemoteBool(string param, bool newUser = false, bool sendEvent = true, bool includeBundle = false)
        {

            if (!newUser && PlayerPrefs.HasKey(param))
            {
                return Boolean.Parse(PlayerPrefs.GetString(param));
            }

            bool ret;

            if ((newUser || includeBundle) && this.remoteConfigInitialized && !String.IsNullOrEmpty(FirebaseRemoteConfig.GetValue(param).StringValue))
            {
                ret = FirebaseRemoteConfig.GetValue(param).BooleanValue;
            }
            else
            {
                ret = constDic.ContainsKey(param) ? Boolean.Parse(constDic[param].ToString()) : false;
            }


            if (newUser && sendEvent)
            {
                PlayerPrefs.SetString(param, ret.ToString());
                // The event carries "B" for true and "A" for false, while PlayerPrefs keeps the
                // text form of the bool.
                this.trackConfigSetEvent(param, ret ? "B" : "A");
            }

            return ret;
        }

        /// <summary>
        /// A key missing from either part concatenates as an empty string, so the result still
        /// contains the dot.
        /// </summary>
        public string GetFullVersion()
        {
            return this.GetString(Type.Version) + "." + this.GetString(Type.HiddenVersion);
        }

    }
}
