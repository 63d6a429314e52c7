using System;
using QuateVia.files;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuateVia.sound
{
	/// <summary>
	/// Background music that follows the module: when a module's scene loads, the engine plays
	/// that module's track in a loop (the menus share one, the level selectors and maps share
	/// one, each mini-game has its own) and keeps a track that is already playing. It lives on a
	/// GameObject kept across scenes; its volume follows the device's music volume.
	/// </summary>
	public class MusicEngine : MonoBehaviour
	{
		public const string MusicFolder = "music/";

		private static MusicEngine instance;

		private AudioSource source;
		private string currentPath;

		public static MusicEngine Instance
		{
			get { return instance; }
		}

		public static MusicEngine CreateInstance()
		{
			if (instance == null)
			{
				GameObject go = new GameObject("MusicEngine");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<MusicEngine>();
			}
			return instance;
		}

		private static float MusicVolume
		{
			get { return LocalSettingsManager.DefaultMasterVolume * LocalSettingsManager.DefaultMusicVolume; }
		}

		private void Awake()
		{
			source = gameObject.AddComponent<AudioSource>();
			source.playOnAwake = false;
			source.loop = true;
			SceneManager.sceneLoaded += OnSceneLoaded;
		}

		private void Start()
		{
			PlayModuleMusic(SceneManager.GetActiveScene().name);
		}

		private void OnDestroy()
		{
			SceneManager.sceneLoaded -= OnSceneLoaded;
			if (instance == this)
			{
				instance = null;
			}
		}

		private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
		{
			PlayModuleMusic(scene.name);
		}

		/// <summary>Keeps the volume with the settings.</summary>
		private void Update()
		{
			source.volume = MusicVolume;
		}

		/// <summary>Plays the track of the module whose scene has the name (nothing for an unknown scene).</summary>
		public void PlayModuleMusic(string sceneName)
		{
			PlayMusic(MusicPathFor(sceneName));
		}

		/// <summary>Plays the track at the resource path in a loop; the same track already playing goes on.</summary>
		public void PlayMusic(string path)
		{
			if (path == currentPath && source.isPlaying)
			{
				return;
			}
			currentPath = path;
			if (path == null)
			{
				source.Stop();
				return;
			}
			source.clip = Resources.Load<AudioClip>(path);
			source.volume = MusicVolume;
			source.Play();
		}

		/// <summary>The track of a module: "music/menu", "music/map", or "music/" and the mini-game's scene name.</summary>
		public static string MusicPathFor(string sceneName)
		{
			SceneName scene;
			if (string.IsNullOrEmpty(sceneName) || !Enum.TryParse(sceneName, out scene) || scene == SceneName.NONE)
			{
				return null;
			}
			if (scene < SceneName.LEVEL_LIST_SELECTOR)
			{
				return MusicFolder + "menu";
			}
			if (scene <= SceneName.PlayPage)
			{
				return MusicFolder + "map";
			}
			return MusicFolder + scene;
		}
	}
}
