using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace Melnovia
{
    /// <summary>
    /// Plain stand-in for the game backend client. A cloud save is kept in the folder "cloud"
    /// under the persistent path, registration hands out a new user id and token, and Game Center
    /// authentication fails. Nothing comes back from the server (no newer save, no
    /// TransactionsFromServer), so random transactions need UseCloudSave off.
    /// </summary>
    public class RemoteDataProvider : MonoBehaviour
    {
        public bool UseCloudSave { get { return Constants.Instance.GetBool(Constants.Type.UseCloudSave); } }

        /// <summary>
        /// Reports success with an empty error.
        /// </summary>
        public void SaveToCloud(string zippedData, Action<string> done)
        {
            string folder = Path.Combine(Application.persistentDataPath, "cloud");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, MelnoviaMain.Instance.PlatformManager.UserId + ".dat"), zippedData);
            done(string.Empty);
        }

        public void Register(string deviceId, string identId, string userBucket, bool updateOnly, Action<string, string> done)
        {
            Debug.Log("Register device " + deviceId + ", identity " + identId + ", bucket " + userBucket + ", update only " + updateOnly);
            if (done != null)
            {
                done(Guid.NewGuid().ToString(), Guid.NewGuid().ToString());
            }
        }

        public IEnumerator DoGameCenterAuth(string playerId, string identityId, string token, Action<string, bool> done)
        {
            Debug.Log("DoGameCenterAuth " + playerId + ": no backend");
            done(null, false);
            yield break;
        }
    }
}
