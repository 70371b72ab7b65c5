// Stand-in for the Unity engine's platform services: Application, PlayerPrefs (a JSON file in the persistent
// folder), Resources (text files beside this assembly, blank art), Debug (console), Screen, Input (the keys
// the host presses), Social (nobody signed in), Canvas, and the asset types (TextAsset, Sprite, Texture,
// Material, AudioClip, AudioSource) as blank placeholders that hold their values.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine {
	/// <summary>
	/// Engine services run here without an engine, and some differ from Unity: Quit only sets
	/// QuitRequested and logs where Unity closes the player, OpenURL logs where Unity opens the
	/// link, and isEditor is fixed at false.
	/// </summary>
	public static class Application {
		/// <summary>Set by Quit(); the host ends when it sees it.</summary>
		public static bool QuitRequested;

		public static bool isEditor { get { return false; } }
		public static string identifier { get { return "com.example.game"; } }

		/// <summary>UNITY_PERSISTENT_DATA_PATH, read on every access (default ./persistent), created if missing.</summary>
		public static string persistentDataPath {
			get {
				string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(path)) path = Path.Combine(Directory.GetCurrentDirectory(), "persistent");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static void OpenURL(string url) {
			Debug.Log("Application.OpenURL: " + url);
		}

		public static void Quit() {
			QuitRequested = true;
			Debug.Log("Application.Quit");
		}
	}

	/// <summary>Keys and values in playerprefs.json in the persistent folder, saved on each change.</summary>
	public static class PlayerPrefs {
		private static Dictionary<string, string> values;
		private static string loadedFrom;

		private static Dictionary<string, string> Values {
			get {
				string file = Path.Combine(Application.persistentDataPath, "playerprefs.json");
				if (values == null || loadedFrom != file) {
					loadedFrom = file;
					values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
				}
				return values;
			}
		}

		internal static void Forget() {
			values = null;
		}

		/// <summary>
		/// Called on every Set, Delete and DeleteAll, so each change reaches the file at once;
		/// Unity keeps changes until PlayerPrefs.Save or quit.
		/// </summary>
		private static void Save() {
			File.WriteAllText(loadedFrom, JsonSerializer.Serialize(values));
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }

		public static string GetString(string key) { return Values.TryGetValue(key, out string v) ? v : ""; }
		public static void SetString(string key, string value) { Values[key] = value; Save(); }

		public static float GetFloat(string key) {
			return Values.TryGetValue(key, out string v) && float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float f) ? f : 0;
		}
		public static void SetFloat(string key, float value) { Values[key] = value.ToString("R", System.Globalization.CultureInfo.InvariantCulture); Save(); }

		public static void DeleteKey(string key) { Values.Remove(key); Save(); }
		public static void DeleteAll() { Values.Clear(); Save(); }
	}

	/// <summary>Loads TextAssets from Resources/ beside this assembly; art comes back as a blank placeholder.</summary>
	public static class Resources {
		private static readonly string[] textExtensions = { ".json", ".txt", ".bytes" };

		public static T Load<T>(string path) where T : Object {
			return Load(path, typeof(T)) as T;
		}

		private static Object Load(string path, Type type) {
			if (type == typeof(TextAsset)) {
				string dir = Path.Combine(Path.GetDirectoryName(typeof(Resources).Assembly.Location), "Resources");
				foreach (string ext in textExtensions) {
					string file = Path.Combine(dir, path + ext);
					if (File.Exists(file)) return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
				}
				return null;
			}
			// A Sprite or AudioClip comes back for any path, even one with no asset, where Unity
			// returns null.
			if (type == typeof(Sprite)) return new Sprite { name = Path.GetFileName(path) };
			if (type == typeof(AudioClip)) return new AudioClip { name = Path.GetFileName(path) };
			return null;
		}
	}

	public static class Debug {
		public static void Log(object message) { Console.Out.WriteLine(message); }
		public static void LogWarning(object message) { Console.Out.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.Out.WriteLine("Error: " + message); }
		public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
	}

	public static class Screen {
		/// <summary>
		/// Fixed values, where Unity reports the real display.
		/// </summary>
		public const int width = 1080;
		public const int height = 1920;
		public const float dpi = 420;
	}

	public enum KeyCode {
		Escape,
		Plus,
		Minus,
		KeypadPlus,
		KeypadMinus,
	}

	public static class Input {
		/// <summary>
		/// Always zero, where Unity gives the pointer's current position.
		/// </summary>
		public static Vector3 mousePosition { get { return Vector3.zero; } }
		private static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }

		/// <summary>Presses the key: GetKeyDown reports it during the next frame only.</summary>
		public static void PressKey(KeyCode key) { pressed.Add(key); }

		internal static void NextFrame() {
			down.Clear();
			down.UnionWith(pressed);
			pressed.Clear();
		}
	}

	public static class Social {
		private static readonly SocialPlatforms.ILocalUser user = new SocialPlatforms.LocalUser();

		public static SocialPlatforms.ILocalUser localUser { get { return user; } }

		public static void ReportScore(long score, string board, Action<bool> callback) {
			// The callback always gets false, where Unity passes whether the platform accepted the
			// report.
			callback?.Invoke(false);
		}

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) {
			callback?.Invoke(false);
		}
	}

	public enum RenderMode {
		ScreenSpaceOverlay,
		ScreenSpaceCamera,
		WorldSpace,
	}

	public class Canvas : Behaviour {
		public RenderMode renderMode { get; set; }
		public float scaleFactor { get; set; } = 1;
		public float referencePixelsPerUnit { get; set; } = 100;

		public bool isRootCanvas {
			get { return this.transform.parent == null || this.transform.parent.GetComponentInParent<Canvas>() == null; }
		}

		public static void ForceUpdateCanvases() {
		}
	}

	public class AudioClip : Object {
	}

	public class TextAsset : Object {
		private readonly string textValue;
		public TextAsset(string text) { this.textValue = text; }
		public string text { get { return this.textValue; } }
	}

	public class Texture : Object {
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture {
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public class Sprite : Object {
		public Texture2D texture { get; set; } = new Texture2D(64, 64);
		public Rect rect { get { return new Rect(0, 0, this.texture.width, this.texture.height); } }
	}

	public class Material : Object {
		private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		public void SetFloat(string property, float value) { this.floats[property] = value; }
		public float GetFloat(string property) { return this.floats.TryGetValue(property, out float v) ? v : 0; }
	}

	public class AudioSource : Behaviour {
		public AudioClip clip { get; set; }
		public void Play() { }
		public void PlayOneShot(AudioClip clip) { }
	}
}

namespace UnityEngine.SocialPlatforms {
	public interface ILocalUser {
		bool authenticated { get; }
	}

	/// <summary>Nobody is ever signed in.</summary>
	internal class LocalUser : ILocalUser {
		public bool authenticated { get { return false; } }
	}
}
