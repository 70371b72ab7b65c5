/*
 * On each enable, shows a loading indicator and polls the platform manager every frame for whether
 * an ad is available for VideoPlacement. It then replaces the loading indicator with either the
 * "available" or the "not available" object.
 */
using Melnovia;
using System.Collections;
using UnityEngine;

namespace IdleRocket
{
    public class VideoLoader : MonoBehaviour
    {
        public Transform VideoAvailable;
        public Transform VideoLoading;
        public Transform VideoNotAvailable;
        public float VideoCheckTime = 3;
        public string VideoPlacement;

        private void OnEnable()
        {
            VideoAvailable.gameObject.SetActive(false);
            VideoNotAvailable.gameObject.SetActive(false);
            VideoLoading.gameObject.SetActive(true);

            // Stops any earlier poll so that re-enabling never runs two timers at once.
            StopAllCoroutines();
            StartCoroutine(Timer());
        }

        private IEnumerator Timer()
        {
            var timer = 0f;
            bool foundVideo = false;
            // Polling lasts up to VideoCheckTime, but a positive result can only end it once at
            // least one second has passed. With a 3-second limit, an ad found at 0.2 s ends the
            // poll at 1 s, while no ad runs the full 3 s. Only the last poll's answer counts.
            while(timer < VideoCheckTime && (!foundVideo || timer < 1f))
            {
                foundVideo = MelnoviaMain.Instance.PlatformManager.IsAdAvailableForPlacement(VideoPlacement);

                timer += Time.deltaTime;
                yield return 0;
            }

            VideoLoading.gameObject.SetActive(false);
            if (foundVideo)
            {
                VideoAvailable.gameObject.SetActive(true);
            }
            else
            {
                VideoNotAvailable.gameObject.SetActive(true);
            }
            
        }
    }
}
