using UnityEngine;

namespace Melnovia {
	/// <summary>
	/// The constructor sets the last created instance. PlayMusic needs Start to have run on it
	/// first.
	/// </summary>
	public class MusicManager : MonoBehaviour {
		public static MusicManager Instance {get; private set;}

		private AudioSource audioSorce;

		public MusicManager() {
			Instance = this;
		}

		public void Start() {
			audioSorce = GetComponent<AudioSource>();
		}

		public static void PlayMusic(string music) {
			// Loads the clip from Resources by path. A path that does not resolve plays a null
			// clip.
			PlayMusic(Resources.Load<AudioClip>(music));
		}

		public static void PlayMusic(AudioClip music) {
			Instance.audioSorce.clip = music;
			Instance.audioSorce.Play();
		}
	}
}
