using UnityEngine;
using System.Collections;
using UnityEngine.Networking;
using System;    // DateTime..
using System.IO; // FileStream..
using Melnovia;

namespace UnbiasedTimeManager
{
    /// <summary>
    /// Game clock built from server 'Date' headers rather than the device clock. Between fetches it
    /// advances by unscaled play time, and by file age after a failed fetch.
    /// </summary>
    public class UnbiasedTime : MonoBehaviour
    {
        const string FIRSTNETWORKTIME_KEY = "FirstNetworkTime";
        const string CORRECTION_KEY = "TimeCorrection";

        static UnbiasedTime m_Instance;

        bool useAltAddress = false;

        ulong fileDiffTime = 0;
        ulong lastUpdatedGameTime; // .. timestamp
        bool isUpdating = false; // = false ..

        // Update interval
        public ulong refreshInterval = 64; // .. in seconds

        // timestamp path
        string timestampFilePath { get { return string.Format("{0}/tmstmp.dat", Application.persistentDataPath); } }

        //initialization state 
        public bool failed = true;

        public event Action<bool, ulong> onTimeReceive;

        // singleton instance
        public static UnbiasedTime Instance
        {
            get
            {
                // Unity overloads the bool test, so a destroyed instance also counts as missing
                // and a new one is created.
                if (!m_Instance)
                {
                    // need to create a game object to attach the singleton
                    var obj = new GameObject("UnbiasedTimeManager", typeof(UnbiasedTime));
                    // AddComponent through the constructor runs Awake, which already assigns
                    // Instance. This line only reads back the same component.
                    m_Instance = obj.GetComponent<UnbiasedTime>();
                }
                return m_Instance;
            }
            private set { m_Instance = value; }
        }
        public bool initialized { get; private set; } // Initialized ..
        // internal data
        ulong lastNetworkTime { get; set; }
        ulong firstNetworkTime { get; set; }
        long timeCorrection { get; set; } // Correcting ~ seconds

        // Time since last update ..
        ulong timeSinceLastUpdate { get { return (ulong)(Time.unscaledTime * 1000f) - lastUpdatedGameTime; } }
        /// <summary>
        /// Seconds elapsed between the first network time ever stored and the latest one.
        /// </summary>
        ulong absSecondsOfLastNetworkTime { get { return lastNetworkTime - firstNetworkTime; } }

        // Returns the current time in seconds
        public double timeInSeconds
        {
            get
            {
                if (!initialized) // Registered ..
                    return 0;
                // this is abs second count of the last network time + milliseconds since last update / 1000
                // check if this is the real ts of the last network time
                // + check doesn't adjust the user's phone time					.....		This is a reason why user won't cheat in reward time !!!
                return absSecondsOfLastNetworkTime + (fileDiffTime + timeSinceLastUpdate) / 1000d - timeCorrection;
            }
        }

        void Awake()
        {
            Instance = this;
            initialized = false;
            // PlayerPrefs has no 64-bit types, so both values are stored as strings.
            firstNetworkTime = PlayerPrefs.HasKey(FIRSTNETWORKTIME_KEY) ? ulong.Parse(PlayerPrefs.GetString(FIRSTNETWORKTIME_KEY)) : 0;
            timeCorrection = PlayerPrefs.HasKey(CORRECTION_KEY) ? long.Parse(PlayerPrefs.GetString(CORRECTION_KEY)) : 0;

            Debug.Log("Awake, init first network time with " + firstNetworkTime);

            lastNetworkTime = firstNetworkTime;
            lastUpdatedGameTime = (ulong)(Time.unscaledTime * 1000f);

            // With no stored first time, the clock counts as failed until a fetch succeeds.
            failed = lastNetworkTime == 0; // .. setting ..

            Initialize();
        }

        // Requests the time again once the update interval has passed ..
        void Update()
        {
            // refreshInterval is in seconds and the elapsed time is in ms. The default of 64
            // refetches after 64000 ms.
            if (timeSinceLastUpdate > refreshInterval * 1000) // Time since last update bigger than update interval ..
                GetTime(); // Get the time again ..
            // Runs every frame while failed. GetTime returns at once while a request is pending,
            // so only one request is active at a time.
            if (failed)
                Initialize();
        }

        void OnApplicationFocus(bool focus)
        {
            if (focus)
                Initialize();
        }

        public void Initialize()
        {
            GetTime();
        }

        // This function requests new time from the server
        public void GetTime()
        {
            // the gettime MUST not be called, if it's in progress, BUT it must NOT stick! ..
            if (isUpdating) { return; }
            // If is not updating ..
            Debug.Log("Requesting time from server!");
            isUpdating = true;
            StartCoroutine(RequestTime()); // Coroutine : requesting time ..
        }

        // This function is useful for getting a DateTime object out of your networkTime.
        public static DateTime GetDateTime(ulong milliseconds)
        {
            var start = new DateTime(1900, 1, 1); // .. start date ..
            return start.AddMilliseconds(milliseconds); // .. start from start .. 1900 ~ time format ..
            // Seconds * 1000f ~ miliseconds  ~ adding milliseconds .. from the start
            //  Start (1900) + milliseconds => Network time in date format ..
        }

        // saves the new time into the file
        private void saveNetworkTime()
        {
            try
            {
                using (var streamWriter = new StreamWriter(timestampFilePath))
                    streamWriter.Write(lastNetworkTime.ToString());
                // A fresh network time replaces the file-age estimate, so that offset must not be
                // added again.
                fileDiffTime = 0; // .. difference is not needed more than network time fetched ..
            }
            catch (Exception e)
            {
                Debug.LogWarning("Save network time error: " + e.Message);
            }
        }

        // This coroutine sends HTTPS request, and reads time from there.
        // More specifically it reads a header response.
        private IEnumerator RequestTime()
        {
            // Varies the query string on each request, so a cached response with an old Date
            // header is unlikely to be reused.
            string randomHash = UnityEngine.Random.Range(100000, 999999).ToString();
            string baseAddress = useAltAddress ? NETWORK_TIME_ADDRESS_ALT : NETWORK_TIME_ADDRESS;
            UnityWebRequest request = UnityWebRequest.Get(baseAddress + randomHash);
            request.timeout = 2;
            // Wait for the Unity network request to finish ..
            yield return request.SendWebRequest();

            // Read the response ..
            string dateTimeString = request.GetResponseHeader("Date");
            bool isError = request.isNetworkError || string.IsNullOrEmpty(dateTimeString);
            // Seconds since 1970 from the header. Zero doubles as the failure marker.
            ulong newNetorkTime = isError ? 0 : (ulong)(DateTime.Parse(dateTimeString, null, System.Globalization.DateTimeStyles.AdjustToUniversal).Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
            if (newNetorkTime == 0)
            {
                failed = true;
                // Addresses alternate on each failure. The one-second pause comes only after the
                // alternate fails, so it happens once per pair of failures.
                if (useAltAddress)
                    yield return new WaitForSeconds(1);
                useAltAddress = !useAltAddress;
                try
                {
                    string filePath = timestampFilePath;
                    if (File.Exists(filePath))
                    {
                        // try to load last network time from the file, add delta, afterwards ... if the first is zero, delta is also zero
                        var lastWriteTime = System.IO.File.GetLastWriteTime(filePath);
                        // This delta uses the device clock, measured from the last successful
                        // save.
                        var diffTime = DateTime.Now - lastWriteTime;

                        fileDiffTime = (ulong)diffTime.TotalMilliseconds;
                        using (var streamReader = new StreamReader(filePath))
                        {
                            string content = streamReader.ReadToEnd();
                            lastNetworkTime = ulong.Parse(content);
                        }
                        // Restarts the in-session timer so that only time after the file load is
                        // added.
                        lastUpdatedGameTime = (ulong)(Time.unscaledTime * 1000f);
                    }
                    else
                    {
                        // first run 
                        fileDiffTime = 0;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogWarning("load network time error: " + e.Message);
                    fileDiffTime = 0;
                }
            }
            else
            {
                useAltAddress = false;
                lastNetworkTime = newNetorkTime;
                // The first time is set once and persisted. It is the zero point of timeInSeconds
                // until SetTime(0) clears it.
                if (firstNetworkTime == 0)
                {
                    firstNetworkTime = lastNetworkTime;
                    PlayerPrefs.SetString(FIRSTNETWORKTIME_KEY, firstNetworkTime.ToString());
                    Debug.Log("Set first network time to " + firstNetworkTime);
                }
                lastUpdatedGameTime = (ulong)(Time.unscaledTime * 1000f);
                saveNetworkTime();
                failed = false;
            }
            isUpdating = false;
            // Set even after a failure, so timeInSeconds then runs from the stored or file-based
            // values.
            initialized = true;
        }

        public void SetTime(double absTimeInSeconds = 0)
        {
            // An argument of zero means a reset. The correction and its saved key are kept.
            if (absTimeInSeconds != 0)
            {
                long debugDT = timeCorrection;
                double dt = timeInSeconds;
                // Example: the clock reads 1000 and the target is 400, so the correction grows by
                // 600 and the clock then reads 400. The cast truncates fractions.
                timeCorrection += (long)(dt - absTimeInSeconds);
                Debug.Log("Set time correction from: " + debugDT + " to " + timeCorrection + " diff " + (timeCorrection - debugDT));
                PlayerPrefs.SetString(CORRECTION_KEY, timeCorrection.ToString());
                Debug.Log("Set time to " + Melnovia.LocaHelper.AsTimeString((float)absTimeInSeconds, true, false) + ", "
                    + Melnovia.LocaHelper.AsTimeString((float)timeInSeconds, true, false));
            }
            else
            {
                Debug.Log("Reset Unbiased timer");
                firstNetworkTime = lastNetworkTime = 0;
                PlayerPrefs.DeleteKey(FIRSTNETWORKTIME_KEY);
                string filePath = timestampFilePath;
                if (File.Exists(filePath))
                    File.Delete(filePath);
            }
        }

        // Should be a reliable source with support for HTTPS
        // Or any other http(s) address with support for 'Date' header ..
        static string NETWORK_TIME_ADDRESS => Environment.GetEnvironmentVariable("UNBIASED_TIME_URL");
        static string NETWORK_TIME_ADDRESS_ALT => NETWORK_TIME_ADDRESS;
    }
}
