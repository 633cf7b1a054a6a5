/*
 * Runs a Sega Genesis emulator inside a Unity scene and ties it to input, saving, sound, rewind
 * and cheats. Awake creates and initialises the emulator, sets its BRAM save path and, with
 * threading on, starts a dedicated updater thread. Start then loads the ROM from Resources and
 * sets State to Playing. Each frame Update draws the emulator's output under lockPhoenixObj, or
 * plays back the rewind buffer. OnDestroy stops and joins the updater thread before it destroys
 * the emulator.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using System.Threading;
using System.Collections;
using System.Collections.Generic;

public class PhoenixManager : MonoBehaviour {

	[Inject]
	private GameInputController inputController;
	[Inject]
	private SaveManager saveManager;

	private Emulator emulator;

	public RawImage mainTexture;
	public Text txtFPS;

	private object lockPhoenixObj = new object();

	public bool isUsingClassicFilter;

	private const int TARGET_FPS_HIGH = 60;
	private const int TARGET_FPS_MED = 45;
	private const int TARGET_FPS_LOW = 30;

	/// <summary>
	/// Set once in Awake: 60 from GetCappedFPS when the updater thread is used, otherwise
	/// TARGET_FPS_MED + 20 = 65.
	/// </summary>
	private int WRAPPER_TARGET_FPS;

	/// <summary>
	/// When false, no updater thread is created and Update steps the emulator with
	/// UpdateSinglePlayer on the main thread instead.
	/// </summary>
	private bool usePhoenixThread = true;
	private Thread phoenixThread;
	private PhoenixUpdater updater;
	private bool isPaused;
	private GameManager gameManager;
	private bool isPlayingRewindVideo;
	/// <summary>
	/// Maps a ROM address to the byte it held before a quick cheat overwrote it, until
	/// RevertROMValue restores it.
	/// </summary>
	private Dictionary<uint, byte> revertList = new Dictionary<uint, byte>();

	/// <summary>
	/// Update is the body of phoenixThread. OnDestroy sets threadShouldStop before joining it, and
	/// the main-thread Update shows fpsMessage in txtFPS.
	/// </summary>
	public abstract class PhoenixUpdater {
		public bool threadShouldStop = false;

		public abstract void Update();
		public string fpsMessage = string.Empty;
	}

	public ConsoleState State {
		get; internal set;
	}

	public enum ConsoleState {
		Idle, Initing, Playing, Pausing, Shutdowning
	}

	/// <summary>
	/// Only raises the flag; the next Update calls then play the rewind buffer and afterwards
	/// restore the rewind state.
	/// </summary>
	public void PlayReWindVideo(){
		isPlayingRewindVideo = true;
	}

	void Awake() {
		State = ConsoleState.Initing;
		gameManager = FindObjectOfType<GameManager>();
		emulator = new SegaGenesis ();

		emulator.Init ();
		EmulatorSetBramSavePath ();

		// Online and local modes get different updaters; any other mode, None included, falls back
		// to the single-player updater.
		if (usePhoenixThread) {
			WRAPPER_TARGET_FPS = GetCappedFPS();
			PhoenixDebug.LogError("TARGET FPS = " + WRAPPER_TARGET_FPS);
			Application.targetFrameRate = WRAPPER_TARGET_FPS;
		} else {
			WRAPPER_TARGET_FPS = TARGET_FPS_MED + 20;
			Application.targetFrameRate = TARGET_FPS_MED + 20;
		}
		
		if (usePhoenixThread) {
			if (gameManager.ModePlay == GameManager.PlayingMode.Single || gameManager.ModePlay == GameManager.PlayingMode.Multiplayer_Local) {
				updater = new PhoenixUpdateSingle (this, emulator);
			} else if (gameManager.ModePlay == GameManager.PlayingMode.Multiplayer_Online){
				updater = new PhoenixUpdateMultiPlayer (this, MultiplayerManager.Instance, emulator);
				MultiplayerManager.Instance.sendReady();
			} else {
				updater = new PhoenixUpdateSingle (this,emulator);
			}

			// The thread starts here in Awake, before Start has loaded the ROM.
			phoenixThread = new Thread (updater.Update);
			phoenixThread.Priority = System.Threading.ThreadPriority.Highest;
			phoenixThread.Start ();
		}

		inputController.enabled = true;
		inputController.SetCBInputHasChange (CBInputHasChange);


		if (InControl.TouchManager.Instance != null) {
			InControl.TouchManager.Instance.enableControlsOnTouch = true;
		}

		saveManager.phoenixManager = this;
	}
		
	/// <summary>
	/// The cast requires the emulator to be a SegaGenesis, which Awake always creates.
	/// </summary>
	public void EmulatorSetBramSavePath(){
		var slotSelected = GameSave.Instance.GetBramSlotPath();

		PhoenixDebug.LogError("SAVELOAD", "slotSelected::" + slotSelected);
		((SegaGenesis)emulator).EmulatorSetBramSavePath (slotSelected);
	}

	/// <summary>
	/// Local modes write input straight into the emulator; every other mode sends only
	/// PlayerKeys[0] to MultiplayerManager.
	/// </summary>
	public void CBInputHasChange () {
		if (gameManager.ModePlay == GameManager.PlayingMode.Single || gameManager.ModePlay == GameManager.PlayingMode.Multiplayer_Local ) {
			emulator.UpdateInput (inputController);
		}
		else {
			MultiplayerManager.Instance.sendInput (inputController.PlayerKeys [0]);
		}
	}

	void Start () {

		PhoenixDebug.LogError("PHX", "LOAD ROM: " + GameConfigs.selectedRomName);

		// A ROM name with no matching TextAsset leaves rom null, and the next line then throws.
		TextAsset rom = Resources.Load<TextAsset>(GameConfigs.selectedRomName);
		byte[] data = rom.bytes;

		PhoenixDebug.Log ("PHX", "Data: " + data.Length);
		emulator.StartGame (data, data.Length);
		PhoenixDebug.Log ("PHX", "Sound enabled: "+ gameManager.SOUND_ENABLE);
		emulator.EnableSound (gameManager.SOUND_ENABLE);

		// A pending save path is loaded once and cleared, so a later Start does not load it again.
		if (!string.IsNullOrEmpty(GameSave.Instance.CurFilePath)) {
			LoadGame(GameSave.Instance.CurFilePath);
			GameSave.Instance.CurFilePath = null;
		}
		if(IsInMultiplayerMode() == false)
		{
			var gameReWind = emulator as IReWindFeature;
			if(gameReWind != null)
			{
				gameReWind.SetupGameReWind(15);
			}
		}
		emulator.UpdateSoundContext (true);
		mainTexture.texture = emulator.GetCurrentTexture ();
		EventManager.TriggerEvent ("ChangeFilter");

		if (IsInMultiplayerMode()) {
			emulator.RegisterDelegate();
		}

		// Update returns early until this point, so nothing is rendered while the game is still
		// loading.
		State = ConsoleState.Playing;
	}

	void OnDestroy () {
		if (usePhoenixThread) {
			updater.threadShouldStop = true;
			// Join blocks the main thread until the updater loop returns, so the emulator is never
			// destroyed while the thread is still using it.
			phoenixThread.Join ();
		}
		emulator.Destroyed();
      	gameManager.ModePlay = GameManager.PlayingMode.None;
		State = ConsoleState.Idle;
	}

	void Update () {
		// Checked before the State test, so rewind playback also runs while paused. Each frame for
		// which RenderFrameRewindBuffer returns true ends Update early and skips the normal
		// Render.
		if(isPlayingRewindVideo)
		{
			PhoenixDebug.Log("PhoenixManager:: isPlayingRewindVideo = true");
			var gameReWind = emulator as IReWindFeature;
			if(gameReWind != null)
			{  
				lock(lockPhoenixObj) {
					if(gameReWind.RenderFrameRewindBuffer())
					{
						return;
					}
					isPlayingRewindVideo = false;
				}

				// Reached only after the flag was cleared inside the lock above, once the buffer
				// is used up.
				if(isPlayingRewindVideo == false)
				{
					lock(lockPhoenixObj) {
						gameReWind.LoadGameReWindState();
					}
					PhoenixDebug.Log("PhoenixManager:: LoadGameReWindStateJenesis is done !!!");
					ResumeGame();
				}
			}
			else{
				isPlayingRewindVideo = false;
				ResumeGame();
			}
		}
		if (State != ConsoleState.Playing) {
			return;
		}

		if (!usePhoenixThread) {
			emulator.UpdateSinglePlayer ();
		}

		lock(lockPhoenixObj) {
			emulator.Render();
		}

		if (txtFPS.isActiveAndEnabled) {
			txtFPS.text = updater.fpsMessage;
		}
	}
	
	public void SetInputControllerStatus (bool status){
		inputController.enabled = status;	
	}


	/// <summary>
	/// Always returns TARGET_FPS_HIGH; the medium and low constants are not chosen here.
	/// </summary>
	public int GetCappedFPS () {
		return TARGET_FPS_HIGH;
	}

	public void SetFPS(int fps) {
		Application.targetFrameRate = fps;
		PhoenixDebug.Log ("PHX", "FPS = " + fps);
	}
	public byte[] GetRawImgData(){
		return emulator.GetFrameBuffer ();
	}


	public void SaveGame(string filePath, SaveStateCompleted callback) {
		bool success = emulator.SaveGame (filePath);
		if (callback != null) {
			callback (success);
		}

	}

	public void LoadGame(string filePath) {
		int slotDefaultValue = 1421567762;

		Debug.LogError("load game" + filePath);
		emulator.LoadGame (filePath, slotDefaultValue);
	}

	/// <summary>
	/// Works only from Playing, so a repeated call does not call OnPause again.
	/// </summary>
	public void PauseGame() {
		if (State == ConsoleState.Playing) {
			State = ConsoleState.Pausing;
			emulator.OnPause();
		}
	}

	public bool IsPauseGame() {
		return State == ConsoleState.Pausing;
	}

	/// <summary>
	/// The state only changes from Pausing, but the sound context and sound setting are applied
	/// again on every call, including after rewind playback.
	/// </summary>
	public void ResumeGame() {
		if (State == ConsoleState.Pausing) {
			State = ConsoleState.Playing;
			emulator.OnResume();
		}
		emulator.UpdateSoundContext(true);
		emulator.EnableSound(gameManager.SOUND_ENABLE);
	}

	/// <summary>
	/// Returns 0 unless the game is Playing or Pausing and exactly one high-score address is
	/// configured; an exception is logged and also gives 0.
	/// </summary>
	public int GetLocalGenesisHighScore () {
		if (State == ConsoleState.Playing || State == ConsoleState.Pausing) {
			try {
				if (GameConfigs.hiScoreAddress.Length == 1) {
					int HiScore = emulator.GetValueAt (Convert.ToUInt32(GameConfigs.hiScoreAddress [0]), GameConfigs.isShort, GameConfigs.isDecimal);
					HiScore = convertHexValue(HiScore);
					PhoenixDebug.Log ("PHX", "Phoenix up HighScore: " + HiScore);
					return HiScore;
				}
			}
			catch (System.Exception ex) {
				PhoenixDebug.Log ("PHX", "Phoenix GetHighScore error: " + ex.ToString());
			}
		}
		return 0;
	}

	/// <summary>
	/// Reads the hex digits as a decimal number: 0x1234 (4660) gives "1234", which becomes 1234. If
	/// a digit is A to F, as in 0x1A, TryParse fails and its out value becomes 0.
	/// </summary>
	private int convertHexValue(int value){
		string hexString = value.ToString("X");
		int.TryParse (hexString, out value);
		return value;
	}

	public void AudioSessionInterruptionBegan (string empty) {
		emulator.UpdateSoundContext(false);
	}

	public void AudioSessionInterruptionEnd (string empty) {
		emulator.UpdateSoundContext(true);
	}

	/// <summary>
	/// Only emulators without ILocalMultiplayerFeature are paused or resumed here. Gaining focus
	/// resumes only while Playing; losing focus or any other state pauses.
	/// </summary>
	void OnApplicationFocus(bool focusStatus) {
		isPaused = !focusStatus;

		if (emulator as ILocalMultiplayerFeature == null) {
			if (!isPaused && State == ConsoleState.Playing) {
				emulator.OnResume ();
			} else {
				emulator.OnPause ();
			}
		}
	}

	/// <summary>
	/// A layout of 6 turns six-button control on and any other value turns it off; emulators
	/// without ISixButtonControll are left unchanged.
	/// </summary>
	public void SetButtonLayout(int buttonLayout) {
		if (emulator as ISixButtonControll != null) {
			((ISixButtonControll)emulator).EnableSixButtonControll(buttonLayout == 6);
		}
	}

	public void SendQuitMessage() {
		if (emulator as ILocalMultiplayerFeature != null) {
			((ILocalMultiplayerFeature)emulator).SendQuitMessage ();
		}
	}

	/// <summary>
	/// Single and None both count as not multiplayer.
	/// </summary>
	public bool IsInMultiplayerMode() {
		if (gameManager.ModePlay == GameManager.PlayingMode.Multiplayer_Online || gameManager.ModePlay == GameManager.PlayingMode.Multiplayer_Local) {
			return true;
		}

		return false;
	}

	public void ClientReconnect() {
		if (emulator as ILocalMultiplayerFeature != null) {
			((ILocalMultiplayerFeature)emulator).ClientReconnect ();
		}
	}

	/// <summary>
	/// Paired with OnEnterForeGround, which resumes the emulator and turns the sound context back
	/// on.
	/// </summary>
	public void OnEnterBackGround () {
		
		emulator.OnEnterBackGround ();
		emulator.UpdateSoundContext (false);

	}

	public void OnEnterForeGround () {
		
		emulator.OnEnterForeGround ();
		emulator.UpdateSoundContext (true);

	}
	public int GetValueAtAddress (uint address, bool isShort, bool isDecimal) {
		return emulator.GetValueAt (address, isShort, isDecimal);
	}
	public void SetValueAtAddress (uint address, uint value, bool isShort) {
		emulator.WriteValueAt (address, value, isShort);
	}
	public int GetByteAtAddress (uint address) {
		return emulator.GetByteAt (address);
	}
	public void SetByteAtAddress (uint address, uint value) {
		emulator.WriteByteAt (address, value);
	}
	/// <summary>
	/// addressString is parsed as hex, and text that is not hex throws FormatException.
	/// </summary>
	public void ApplyQuickCheat (string addressString, string valueString, string description = "") {
		uint address = uint.Parse (addressString, System.Globalization.NumberStyles.HexNumber);

		// valueString must hold at least four hex digits; the first two digits go to address + 1
		// and the next two to address, so "1A2B" writes 0x2B at address and 0x1A at address + 1. A
		// shorter string throws ArgumentOutOfRangeException. The two original bytes are kept in
		// revertList, and RevertROMValue writes them back 30 seconds later.
		int hexValue1 = int.Parse (valueString.Substring (0, 2), System.Globalization.NumberStyles.HexNumber);
		int hexValue2 = int.Parse (valueString.Substring (2, 2), System.Globalization.NumberStyles.HexNumber);

		// TryAdd keeps the earliest saved byte, so a second cheat on the same address does not
		// replace the true original with the cheat's value.
		revertList.TryAdd (address, emulator.GetRomAt (address));
		revertList.TryAdd (address + 1, emulator.GetRomAt (address + 1));
		emulator.WriteRomAt (address, Convert.ToByte (hexValue2)); //hexValue 2 is the value
		emulator.WriteRomAt(address + 1, Convert.ToByte (hexValue1));  
		StartCoroutine (RevertROMValue (description, address, Convert.ToByte (hexValue2)));

		Debug.Log ("CHEAT APPLIED: " + description + " | " + addressString + " | " + valueString);
	}

	/// <summary>
	/// If two cheats hit the same address, the first coroutine to finish restores both bytes and
	/// removes the entries, and the second then finds no key and does nothing.
	/// </summary>
	private IEnumerator RevertROMValue (string description, uint address, byte value) {
		yield return new WaitForSeconds (30);
		if (revertList.ContainsKey (address)) {
			emulator.WriteRomAt(address, revertList [address]);
			emulator.WriteRomAt (address + 1, revertList [address + 1]);
			revertList.Remove (address);
			revertList.Remove (address + 1);
			Debug.Log ("CHEAT REVERTED: " + description);
		}
	}
}
