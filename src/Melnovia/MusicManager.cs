using UnityEngine;

namespace Melnovia {
	/// <summary>
	/// Start sets the last started instance, once it has its audio source, so PlayMusic needs
	/// Start to have run on one first.
	/// </summary>
	public class MusicManager : MonoBehaviour {
		public static MusicManager Instance {get; private set;}

		private AudioSource audioSorce;

		public void Start() {
			audioSorce = GetComponent<AudioSource>();
			Instance = this;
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
