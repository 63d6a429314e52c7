/*
 * Shows a startup screen that moves on to the next part of the game. On Android with a downloader
 * assigned, it first downloads the OBB and quits if that fails. It then initialises the game,
 * plays a random welcome sound, and moves on after showTime seconds or on a click or key press
 * outside menus. Escape quits the application.
 */
using System.Collections;
using QuateVia.dataaccess;
using QuateVia.ui;
using QuateVia.user;
using UnityEngine;
using UnityEngine.Serialization;
using QuateVia.ui.menus;
using QuateVia.adaptation;

public class SponsorScreen : MonoBehaviour {

	public AudioClip[] welcomeSounds = null;
	public OBBDownloader obbDowloader = null;
	
	bool ready = false;
	bool nextModuleStarting = false;
	
	public float showTime = 1.0f;
	
	public void Awake() {
		GInput.OnEscapePressedEvent += OnEscPressed;
	}
	
	protected void Start () {

		// Load OBB
		if (obbDowloader != null && Application.platform == RuntimePlatform.Android) {
			StartCoroutine(obbDowloader.DownloadOBBRoutine(delegate(bool value) {
				if (value) {
					StartCoroutine(Ready());
				}
				else {
					Debug.LogError("Failed to load OBB");
					Application.Quit();
				}
			}));
		}
		else {
			StartCoroutine(Ready());
		}
	}
	
	private void OnDestroy() {
		GInput.OnEscapePressedEvent -= OnEscPressed;
	}

	//Prepare the game for the player
	IEnumerator Ready() {
		
		QuateVia.EkapeliInitializer.Initialize();
		yield return null;
		
		InfoLookup.FindInfo();

		if (welcomeSounds != null && welcomeSounds.Length > 0) {
			// Random.Range with integer bounds excludes the upper bound, so the index stays
			// between 0 and Length-1.
			QuateVia.sound.SoundEngine.Instance.Play(welcomeSounds[UnityEngine.Random.Range(0, welcomeSounds.Length)]);
		}

		ready = true;

		StartCoroutine(StartGame());
	}
	
	IEnumerator StartGame() {

		yield return new WaitForSeconds(showTime);
		
		// Update disables the component after input, so this check skips the timed start once
		// input has already started the next module.
		if (enabled) {
			StartNextModule();
		}
	}

	bool OnEscPressed() {
		Application.Quit();
		return true;
	}
	
	// Update is called once per frame
	void Update () {
		if(!ready) {
			return;
		}
		
		if(! MenuManager.Instance.InMenus()) {
			if(Input.GetMouseButtonDown(0) || Input.anyKey) {
				enabled = false;
				StartNextModule();
			}
		}
	}


	void StartNextModule() {
		// The flag is set before the exit checks, so a single call blocks every later attempt,
		// even when that call returned early.
		if (this.nextModuleStarting) {
			return;
		}
		this.nextModuleStarting = true;

		if(QuateVia.Game.Exited || QuateVia.ui.menus.ErrorLogView.HasInstance) {
			return;
		}

		var autoLogin = new AutoLoginManager();
		QuateVia.Protobuf.User.ProtoUserAutoLogin al = autoLogin.GetAutoLogin();

		if (QuateVia.game.GameSettings.onlineSettings.useServers && al == null) {
             QuateVia.Game.Instance.ActivateModule(SceneName.Authentication, false);
        }
        else {
             QuateVia.playerselector.PlayerSelector.StartPlayerSelector();
        }
	}
}
