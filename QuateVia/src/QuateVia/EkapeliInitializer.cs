using UnityEngine;
using QuateVia.game;
using QuateVia.files;
using QuateVia.player;
using QuateVia.connection;
using QuateVia.adventuremap;
using QuateVia.levels;

namespace QuateVia
{
	/// <summary>
	/// This MonoBehaviour handles the initialization logic of Ekapeli
	/// when Game module is passed. This is better than using singletons
	/// since they have no logic on WHEN they should be initialized.
	/// </summary>
	[DisallowMultipleComponent]
	public class EkapeliInitializer : MonoBehaviour
	{
        private void Awake()
        {
            // Nothing is set up while the SponsorScreen scene is active.
            if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "SponsorScreen")
            {
                Debug.Log("Ignoring EkapeliInitializer in SponsorScreen");
                return;
            }
            
            Initialize();
        }

        public static void Initialize()
		{
			// An existing Game.Instance is taken as setup already done, so repeated calls return
			// at once.
			if (Game.Instance != null)
			{
				return;
			}
			
			// Loom added on top of every new scene for convenicence. It takes care
			// of the threading issues as mostly all lib code expects to be
			// operated on the actual main thread.
			Loom.Initialize();

			Application.runInBackground = false;

			Game.IsMobile = (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer);
			Game.IsDebugBuild = Debug.isDebugBuild;

			// Loaded first, because GameSettings.isGame and the logging flags are read further
			// down.
			GameSettings.LoadSettings(GameID.Ekapeli);
			ResourceList.ForceInit();

			Ekapeli.CreateInstance();

			QualitySettings.vSyncCount = LocalSettingsManager.Instance.VSyncEnabled ? 1 : 0;

			var module = GameModule.FindModule();
			
			if (module)
			{
				// A scene that needs a player, opened without one, gets a test player.
				if (module.mustHaveCurrentPlayer)
				{
					if (PlayerHandler.CurrentPlayer == null)
					{
						PlayerHandler.SetTestPlayer();
					}
				}
			}

			// Lets not connect to servers if just browsing the art, music etc..

			if (GameSettings.isGame)
			{
				GraphoServerConnection.InitServers(LaunchConfig.Instance.gameID);

				if (AuthServer.hasInstance)
				{
					// On a forced logout, unless the game is exiting, map progress is saved and
					// LoginScreen is shown, both on the main thread.
					AuthServer.Instance.logoutListener = () =>
					{
						if (!Game.Exited)
						{
							Loom.QueueOnMainThread(() =>
							{
								if (AdventureMapLevelSelector.HasInstance)
								{
									AdventureMapLevelSelector.Instance.Save();
								}
								Debug.LogWarning("Forcing user exit to LoginScreen");
								Game.Instance.ActivateModule(SceneName.LoginScreen);
							});
						}
					};
				}
		
				ModuleTime.CreateInstance();
				CardsMap.ForceInit();
				game.WearableItems.ForceInit();
				pets.PlayerPets.ForceInit();
				
				if (GameSettings.logging.fullLogs)
				{
					game.Logging.GameLogger.CreateInstance();
					game.Logging.GameLogger.instance.SubscribeEvents();
				}

				GameLevels.CreateInstance();
				sound.SoundEngine.CreateInstance();
				sound.MusicEngine.CreateInstance();
				utils.AutoPauseHandler.CreateInstance();
				
				PlayerDataSaver.CreateInstance();
			}

			// Runs whether or not servers were set up.
			MouseCursorManager.Init();
		}
	}
}
