using UnityEngine;

namespace Melnovia
{
    /// <summary>
    /// Plays short sounds through one AudioSource; silent while SoundEnabled is false (the game
    /// sets it from its sound option).
    /// </summary>
    public static class SoundManager
    {
        public static bool SoundEnabled = true;

        private static AudioSource source;

        /// <summary>
        /// The clip is loaded from Resources by name, as MusicManager does.
        /// </summary>
        public static void PlaySound(string name)
        {
            PlaySound(Resources.Load<AudioClip>(name));
        }

        public static void PlaySound(AudioClip clip)
        {
            if (!SoundEnabled)
            {
                return;
            }
            if (source == null)
            {
                source = new GameObject("SoundManager").AddComponent<AudioSource>();
                Object.DontDestroyOnLoad(source.gameObject);
            }
            source.PlayOneShot(clip);
        }
    }
}
