/*
 * Runs the whole flow of a bike racing scene from one singleton: menus, mode and level selection,
 * loading a level prefab, the countdown, timing, crash and win handling, pause and sound. UI
 * buttons call its public methods, and Update polls the keyboard and forwards it as flags to
 * Motorcycle_Controller.Instance. LoadLevelCoroutine is the hub: it tears down the old level and
 * bike, spawns new ones at the start or at a saved checkpoint, and runs a countdown that ends by
 * showing _GameScreen2. That screen's active state is what lets Update run the timer and read
 * controls. Unlock progress, best times and checkpoints live in PlayerPrefs under keys suffixed
 * with the level number, while the mode flags m1/m2 and the crash and skip counters are static.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class MenuManager : MonoBehaviour {
	/// <summary>
	/// Set in Awake, so the component that woke last is the one other scripts reach for crash,
	/// finish and ground reports.
	/// </summary>
	public static MenuManager Instance;
	
	/// <summary>
	/// Upper bound for the mode 2 button list, which numbers buttons from 16 up to this value, and
	/// for LoadNextLevel. With a value of 15 or less the mode 2 list stays empty.
	/// </summary>
	public int _NumberLevels = 3;
	public GameObject _LevelButtonPrefab;
	public GameObject _LevelButtonsContainer;
	public GameObject _LevelButtonsContainer1;
	public GameObject _MainMenu;
	public GameObject _ModeSelect;
	public GameObject _LevelSelect;
	public GameObject _LevelSelect1;
	public GameObject _LoadScreen;
	public GameObject _PausedScreen;
	public GameObject _WinScreen;
	public GameObject _CrashedScreen;
	public GameObject _GameScreen1;
	public GameObject _GameScreen2;
	public GameObject _CrashedSubScreen;
	public GameObject _SkipLevel;
	public GameObject _LoadingImage;

	/// <summary>
	/// The level loaded or being loaded. DeleteCheckpoint builds its keys from it, so it must still
	/// hold the old level when that level's checkpoint is cleared.
	/// </summary>
	public int _LevelNumber = 0;
	public int _LevelMax = 0;

	public GameObject _MotorCyclePrefab;
	public GameObject _MotoPrefab;

	public bool _Crashed = false;
	public float _LevelTimer = 0f;

	private int _DeathCount = 0;
	/// <summary>
	/// -1 means no restart press is in progress; 0 or more is how many seconds the restart button
	/// has been held, counted in Update.
	/// </summary>
	private float _RestartTimer = -1f;
	private int _DeathCountMax = 5;

	public Text _TitleText;
	public Text _SubTitleText;
	public Text _TimeLabel;
	public Text _DistanceLabel;
	public Text _LevelLabel;
	public Text _WinLabel;
	public Text _SoundLabel;
	public Text _CrashedLabel;
	public Text _TapToStartLabel;
	public Text _PauseInfoLabel;
	public Image _Overlay;
	public Text _LoadingLabel;
	public ScrollRect _ScrollRect;

	public AudioSource _SFXSource;
	public AudioSource _MusicAudioSource;
	public AudioClip _CountDownClip;
	public AudioClip _CrashedClip;
	public AudioClip _WinClip;
	public AudioClip _ButtonClip;

	private Transform _FinishTransform;
	private Transform _PlayerTransform;

	public bool _IsOnGround = true;

	public GameType _GameType;

	public enum GameType
	{
		Moto,
		ATV
	}

	public GameObject Bike;
	public GameObject bikebody;
	public GameObject victoryeffects;
	public GameObject victoryeffects1;
	public GameObject UICanvas;
	public GameObject Env;
	/// <summary>
	/// Mode flags, set as a pair by Mode1 and Mode2 and read by level loading, Finished and
	/// LoadNextLevel. Being static, they survive the scene reload done by the Home button.
	/// </summary>
	public static bool m1;
	public static bool m2;
	public GameObject canvas;

	public GameObject skiplevelbutton;
	public Button Checkpoint;


	int RandomChangeSky;
	int RandomChangeEnv;

	/// <summary>
	/// LoadLevelCoroutine indexes these arrays at fixed positions. Mode 1 needs at least 6 skies;
	/// mode 2 needs 18 Envtex, 6 EnvMaterial, and 3 each of M2Ramptex, M2Rampmaterial and sky.
	/// </summary>
	public Texture[] Envtex;
	public Texture[] M2Ramptex;
	public Material[] sky;
	public Material[] M2Rampmaterial;
	public Material[] EnvMaterial;

	public static int failcount;
	public static int skiplvlcount;

	bool adshow;

	void Awake()
	{
		Instance = this;
	}

	void Start()
	{
		// First-run defaults. Mode 1 unlocks from level 1, and mode 2, whose levels are numbered
		// from 16, unlocks from level 16.
		if(PlayerPrefs.HasKey ("levelMax")==false)
		{
			PlayerPrefs.SetInt ("levelMax", 1);
			PlayerPrefs.Save ();
		}

		if(PlayerPrefs.HasKey ("levelMax1")==false)
		{
			PlayerPrefs.SetInt ("levelMax1", 16);
			PlayerPrefs.Save ();
		}
			
		StartCoroutine (FadeMusic (true));

		// Every spawn in LoadLevelCoroutine uses _MotorCyclePrefab, so whatever _MotoPrefab holds
		// at Start is the bike used from then on.
		_MotorCyclePrefab = _MotoPrefab;

		if (ADManager.Instance) {
			ADManager.Instance.HideBannerTopRight();
		}
	}

	IEnumerator PopulateLevelButtons ()
	{
		// Destroy only takes effect at the end of the frame, so the 0.1 s wait lets the old
		// buttons go before the new ones are added.
		foreach (Transform child in _LevelButtonsContainer.transform) {
			Destroy (child.gameObject);
		}
		
		yield return new WaitForSeconds (0.1f);

		// The mode 1 list is fixed at 15 buttons numbered 1 to 15, whatever _NumberLevels is.
		for (int i = 0; i < 15; i++) {
			GameObject go = (GameObject)Instantiate (_LevelButtonPrefab);
			go.transform.SetParent (_LevelButtonsContainer.transform, false);

			go.GetComponent<LevelButtonScript> ().SetLevelNumber (i + 1);
		}
	}
	IEnumerator PopulateLevelButtons1 ()
	{
		foreach (Transform child in _LevelButtonsContainer1.transform) {
			Destroy (child.gameObject);
		}
		
		yield return new WaitForSeconds (0.1f);

		for (int i = 15; i < _NumberLevels; i++) {
			GameObject go = (GameObject)Instantiate (_LevelButtonPrefab);
			go.transform.SetParent (_LevelButtonsContainer1.transform, false);
			
			go.GetComponent<LevelButtonScript> ().SetLevelNumber (i + 1);
		}
	}

	void Update()
	{
		// Escape on the pause screen resumes play. Otherwise, the timer and controls only run
		// while the loading screen is hidden and _GameScreen2 is on. LoadLevelCoroutine turns that
		// screen on at GO, and crash, finish and pause turn it off.
		if (_PausedScreen.activeSelf && Input.GetKeyDown(KeyCode.Escape))
			PausePressed ();
		else if (!_LoadScreen.activeSelf && _GameScreen2.activeSelf) {
			_LevelTimer += Time.deltaTime;

			if (_TimeLabel) {
				System.TimeSpan t = System.TimeSpan.FromSeconds (_LevelTimer);
				// TimeSpan parts are shown as minutes, seconds and hundredths. For example, 75.456
				// s gives 1, 15 and 456/10 = 45, so the label reads "01:15:45". Hours are not
				// shown, so 3661 s reads "01:01:00".
				_TimeLabel.text = string.Format ("{0:D2}:{1:D2}:{2:D2}", t.Minutes, t.Seconds, t.Milliseconds / 10);
			}

			if (_FinishTransform && _PlayerTransform) {
				// Height is zeroed on both points, so this is the ground-plane distance. For
				// example, finish (30, 5, 40) and player (0, 0, 0) give 50, shown as "50m".
				Vector3 finish = _FinishTransform.position;
				finish.y = 0f;

				Vector3 player = _PlayerTransform.position;
				player.y = 0f;

			
				_DistanceLabel.text = "Distance To Finish: " + Mathf.RoundToInt(Vector3.Distance(finish, player)) + "m";
			}

			// accelerate
			if(Input.GetKeyUp(KeyCode.UpArrow) || Input.GetKeyUp (KeyCode.W))
			{AccelerateStop ();}
			


			else if(Input.GetKey(KeyCode.UpArrow) || Input.GetKey (KeyCode.W))
			{AccelerateStart ();}


			// brake
			if(Input.GetKeyUp(KeyCode.DownArrow) || Input.GetKeyUp (KeyCode.S))
			{BrakeStop ();}

			else if(Input.GetKey(KeyCode.DownArrow) || Input.GetKey (KeyCode.S))
			{BrakeStart ();}

			// left
			if(Input.GetKeyUp(KeyCode.LeftArrow) || Input.GetKeyUp (KeyCode.A))
			{LeftStop ();}
	
			else if(Input.GetKey(KeyCode.LeftArrow) || Input.GetKey (KeyCode.A))
			{LeftStart ();}

			// right
			if(Input.GetKeyUp(KeyCode.RightArrow) || Input.GetKeyUp (KeyCode.D))
			{RightStop ();}

			else if(Input.GetKey(KeyCode.RightArrow) || Input.GetKey (KeyCode.D))
			{RightStart ();}

			// In each key pair above, a release is checked before a hold, so the release frame
			// sends the Stop call and every held frame re-sends Start. R restarts at once and
			// keeps any saved checkpoint, unlike holding the restart button.
			if(Input.GetKeyDown (KeyCode.R))
			{Restart ();}

			if (Input.GetKeyDown(KeyCode.Escape))
				PausePressed ();

			// call restart course
			if (_RestartTimer >= 0f) {
				// Example of a hold: after RestartButtonStart sets 0, the count passes 1 after
				// just over a second. It is then set back to -1, so the later RestartButtonEnd
				// does nothing, and RestartCourse clears the checkpoint and reloads.
				_RestartTimer += Time.deltaTime;

				// if held for 1 second
				if(_RestartTimer > 1f) {
					_RestartTimer = -1f;
					RestartCourse ();
				}
			}

		}

		// Read outside the gameplay branch, so Space sets jump whenever a controller exists. Only
		// JumpStop clears it here.
		if (Input.GetKeyDown (KeyCode.Space) && Motorcycle_Controller.Instance != null) {
			Motorcycle_Controller.Instance.jump = true;
		}

	}

	public void LoadMainMenu()
	{
		_MainMenu.SetActive(true);
		_PausedScreen.SetActive(false);

		_Overlay.gameObject.SetActive (true);
		// Alpha is set near zero and then cross-faded to 1 over zero seconds, so the overlay
		// becomes opaque at once.
		_Overlay.canvasRenderer.SetAlpha (0.01f);
		_Overlay.CrossFadeAlpha (1.0f, 0f, false);

		// The spawned bike is found by the name Unity gives an instantiated clone, so only one
		// such object is expected.
		GameObject oldPlayer = GameObject.Find ("MotoCS(Clone)");
		if (oldPlayer)
			Destroy (oldPlayer);
		Time.timeScale = 1f;
		StartCoroutine (FadeMusic (true));
	}
	
	public void LoadLevelSelect()
	{StartCoroutine (PopulateLevelButtons ());
		StartCoroutine (LoadLevelSelectCoroutine ());
	}
	public void LoadLevelSelect1()
	{StartCoroutine (PopulateLevelButtons1 ());
		StartCoroutine (LoadLevelSelectCoroutine ());
	}

	IEnumerator LoadLevelSelectCoroutine (){
				
		Time.timeScale = 1f;
		StartCoroutine (FadeMusic (true));
		
		GameObject oldPlayer = GameObject.Find ("MotoCS(Clone)");
		if (oldPlayer)
			Destroy (oldPlayer);
		
		_WinScreen.SetActive (false);
		_PausedScreen.SetActive (false);
		_GameScreen1.SetActive (false);
		_GameScreen2.SetActive (false);

		_MainMenu.SetActive(false);
		_ModeSelect.SetActive(true);

		yield return null;
		
	}

	public void Restart()
	{
		// The level number does not change, so LoadLevelCoroutine keeps the checkpoint and the
		// bike respawns there.
		LoadLevel (_LevelNumber);
		Checkpoint.interactable=false;
	}

	public void RestartButtonStart()
	{
		_RestartTimer = 0f;
	}

	public void RestartButtonEnd()
	{
		// A release after at least a second of holding restarts from the level start; a shorter
		// press keeps the checkpoint. A release with the timer already back at -1 does nothing.
		if (_RestartTimer >= 1f) {
			RestartCourse ();
		} else if (_RestartTimer >= 0f) {
			Restart();
		}

		_RestartTimer = -1f;
	}

	public void RestartCourse()
	{
		// The checkpoint is cleared while _LevelNumber still names this level, so the reload that
		// follows starts from "Start".
		DeleteCheckpoint ();
		LoadLevel(_LevelNumber);
	}

	public void PlayAgain()
	{
		LoadLevel(_LevelNumber);
	}

	public void SkipLevel()
	{
		// Goes through the same unlock step as finishing, so skipping a level also unlocks the
		// next one.
		LoadNextLevel(true);
		skiplevelbutton.SetActive(false);
	}

	public void LoadLevel(int levelNumber)
	{
		StartCoroutine (LoadLevelCoroutine (levelNumber));
	}

	IEnumerator LoadLevelCoroutine(int levelNumber)
	{

		// Crashed starts CrashedCoroutine by its name string, which is what allows this call to
		// stop it by the same string.
		StopCoroutine ("CrashedCoroutine");
		yield return new WaitForEndOfFrame();
		// A crash leaves timeScale slowed and pause leaves it at 0. It is reset before the timed
		// waits below, which would otherwise run slowly or never end.
		Time.timeScale = 1f;

		_Overlay.gameObject.SetActive (true);
		_Overlay.canvasRenderer.SetAlpha (0.01f);
		_Overlay.CrossFadeAlpha (1.0f, 0f, false);

	

		if(adshow)
		{
			adshow=false;
		}

		if (ADManager.Instance) 
		{
			ADManager.Instance.ShowBannerTopRight ();
			ADManager.Instance.HideBannerSmart ();
		}
		
		if(m1)
		{

		// Integer Random.Range excludes its upper bound, so this gives 0 to 5, each mapped to the
		// sky with the same index.
		RandomChangeSky = Random.Range(0, 6);
		
		if(RandomChangeSky == 0)
		{
		RenderSettings.skybox=sky[0];
		}

		if(RandomChangeSky == 1)
		{
		RenderSettings.skybox=sky[1];
		}

		if(RandomChangeSky == 2)
		{
		RenderSettings.skybox=sky[2];
		}

		if(RandomChangeSky == 3)
		{
		RenderSettings.skybox=sky[3];
		}

		if(RandomChangeSky == 4)
		{
		RenderSettings.skybox=sky[4];
		}


		if(RandomChangeSky == 5)
		{
		RenderSettings.skybox=sky[5];
		}
		}
		
		if(m2)
		{

		// Picks set k from 0 to 2. Envtex entries 6k to 6k+5 go on the six environment materials,
		// and ramp texture k and sky k are applied; k = 2 uses Envtex 12 to 17. These are Material
		// objects, so every renderer sharing them changes too.
		RandomChangeEnv = Random.Range(0, 3);
		
		if(RandomChangeEnv == 0)
		{
			
			EnvMaterial[0].mainTexture=Envtex[0];
			EnvMaterial[1].mainTexture=Envtex[1];
			EnvMaterial[2].mainTexture=Envtex[2];
			EnvMaterial[3].mainTexture=Envtex[3];
			EnvMaterial[4].mainTexture=Envtex[4];
			EnvMaterial[5].mainTexture=Envtex[5];

			M2Rampmaterial[0].mainTexture=M2Ramptex[0];
			M2Rampmaterial[1].mainTexture=M2Ramptex[0];
			M2Rampmaterial[2].mainTexture=M2Ramptex[0];
			RenderSettings.skybox=sky[0];
		}

		if(RandomChangeEnv == 1)
		{
			EnvMaterial[0].mainTexture=Envtex[6];
			EnvMaterial[1].mainTexture=Envtex[7];
			EnvMaterial[2].mainTexture=Envtex[8];
			EnvMaterial[3].mainTexture=Envtex[9];
			EnvMaterial[4].mainTexture=Envtex[10];
			EnvMaterial[5].mainTexture=Envtex[11];

			M2Rampmaterial[0].mainTexture=M2Ramptex[1];
			M2Rampmaterial[1].mainTexture=M2Ramptex[1];
			M2Rampmaterial[2].mainTexture=M2Ramptex[1];
			RenderSettings.skybox=sky[1];
		}

		if(RandomChangeEnv == 2)
		{
			EnvMaterial[0].mainTexture=Envtex[12];
			EnvMaterial[1].mainTexture=Envtex[13];
			EnvMaterial[2].mainTexture=Envtex[14];
			EnvMaterial[3].mainTexture=Envtex[15];
			EnvMaterial[4].mainTexture=Envtex[16];
			EnvMaterial[5].mainTexture=Envtex[17];

			M2Rampmaterial[0].mainTexture=M2Ramptex[2];
			M2Rampmaterial[1].mainTexture=M2Ramptex[2];
			M2Rampmaterial[2].mainTexture=M2Ramptex[2];
			RenderSettings.skybox=sky[2];
		}
		}

		_LoadingImage.SetActive (true);
		_LoadingLabel.text = "LOADING";
		_LoadScreen.SetActive(true);
		_PausedScreen.SetActive (false);
		_LevelSelect.SetActive (false);
		_LevelSelect1.SetActive (false);
		_ModeSelect.SetActive(false);
		_CrashedScreen.SetActive(false);
		_WinScreen.SetActive(false);
		victoryeffects.SetActive (false);
		victoryeffects1.SetActive (false);
		_GameScreen1.SetActive(false);
		_GameScreen2.SetActive (false);


		// Runs before _LevelNumber is overwritten, so it clears the checkpoint keys of the level
		// being left, not the new one.
		if (levelNumber != _LevelNumber) {
			DeleteCheckpoint ();
		}
		
		_LevelNumber = levelNumber;
		
		GameObject oldPlayer = GameObject.Find ("MotoCS(Clone)");
		if (oldPlayer)
			Destroy (oldPlayer, 0.1f);
		
		yield return new WaitForSeconds(1f);
		
		GameObject[] oldLevels = GameObject.FindGameObjectsWithTag ("Level");
		foreach (GameObject level in oldLevels)
			Destroy (level, 0.1f);
		
		// Level n is loaded from Resources under the name "Level" plus n, for example "Level7".
		// Its root is expected to carry the "Level" tag so the next load can find and destroy it.
		GameObject levelPrefab = Resources.Load ("Level" + levelNumber) as GameObject;
		
		// The old level was destroyed with a 0.1 s delay, so this wait makes sure it is gone
		// before the new prefab appears.
		yield return new WaitForSeconds(1f);
		Instantiate (levelPrefab, Vector3.zero, Quaternion.identity);
		
		GameObject startPosition = GameObject.Find ("Start");
		
		// A saved checkpoint holds the name of a GameObject in the level, looked up with Find.
		// Checkpoint objects therefore need unique names in the level prefab. The bike spawns 2
		// units above it, and the saved race time is restored.
		if (PlayerPrefs.HasKey ("CheckPoint" + _LevelNumber)) {
			GameObject checkpoint = GameObject.Find (PlayerPrefs.GetString ("CheckPoint" + _LevelNumber));
			checkpoint.GetComponent<Collider> ().enabled = false;
			Instantiate (_MotorCyclePrefab, checkpoint.transform.position + new Vector3 (0f, 2f, 0f), Quaternion.identity);

			Bike = GameObject.Find ("MotoCS(Clone)");
			bikebody= GameObject.Find ("MotoCS(Clone)/body");
			victoryeffects= GameObject.Find ("MotoCS(Clone)/body/ParachuteMan");
			victoryeffects.SetActive (false);
			_LevelTimer = PlayerPrefs.GetFloat ("CheckPointTime" + Instance._LevelNumber);
			// CurrentCheckpoint mirrors the checkpoint in use. The start branch deletes it, so it
			// exists only for a checkpoint spawn.
			PlayerPrefs.SetString ("CurrentCheckpoint", PlayerPrefs.GetString ("CheckPoint" + _LevelNumber));
			PlayerPrefs.Save ();
		} else {
			Instantiate (_MotorCyclePrefab, startPosition.transform.position, Quaternion.identity);


			Bike = GameObject.Find ("MotoCS(Clone)");
			bikebody= GameObject.Find ("MotoCS(Clone)/body");
			victoryeffects= GameObject.Find ("MotoCS(Clone)/body/ParachuteMan");
			victoryeffects.SetActive (false);
			_LevelTimer = 0f;
			PlayerPrefs.DeleteKey ("CurrentCheckpoint");
		}

		// Requires an object tagged "Finish" in the new level and a Motorcycle_Controller.Instance
		// from the spawned bike.
		_FinishTransform = GameObject.FindGameObjectWithTag ("Finish").transform;
		_PlayerTransform = Motorcycle_Controller.Instance.body.transform;

		if (_FinishTransform && _PlayerTransform) {
			Vector3 finish = _FinishTransform.position;
			finish.y = 0f;
			
			Vector3 playerRoot = _PlayerTransform.position;
			playerRoot.y = 0f;
			
			_DistanceLabel.text = "Distance To Finish: " + Mathf.RoundToInt(Vector3.Distance(finish, playerRoot)) + "m";
		}

		_LevelLabel.text = "Level " + _LevelNumber;

		// Show the starting time
		System.TimeSpan t = System.TimeSpan.FromSeconds (_LevelTimer);
		_TimeLabel.text = string.Format ("{0:D2}:{1:D2}:{2:D2}", t.Minutes, t.Seconds, t.Milliseconds / 10);

		_Crashed = false;

		//HIDING OVERLAY

		_Overlay.CrossFadeAlpha (0.01f, 3.0f, false);

		// The first game screen is made fully opaque now, though it stays inactive until the count
		// reaches 1.
		CanvasGroup cG = _GameScreen1.GetComponent<CanvasGroup> ();
		cG.alpha = 1f;

		if (ADManager.Instance) 
		{
			ADManager.Instance.HideBannerTopLeft ();
			ADManager.Instance.HideBannerTopRight ();
			ADManager.Instance.HideBannerSmart ();
		}

		StartCoroutine (FadeMusic (false));
		_LoadingImage.SetActive (false);

		// Countdown "3", "2", "1", "GO", about a second apart, with a click on each number and the
		// countdown clip on GO.
		yield return new WaitForEndOfFrame ();
		_LoadingLabel.text = "3";
		yield return new WaitForEndOfFrame ();
		_SFXSource.PlayOneShot (_ButtonClip);

		yield return new WaitForSeconds (1f);
		_LoadingLabel.text = "2";
		_SFXSource.PlayOneShot (_ButtonClip);
		
		yield return new WaitForSeconds (1f);
		_LoadingLabel.text = "1";
		_SFXSource.PlayOneShot (_ButtonClip);
		
		_GameScreen1.SetActive(true);
		
		
		yield return new WaitForSeconds (1f);
		_SFXSource.PlayOneShot (_CountDownClip);
		_LoadingLabel.text = "GO";
		
		_Overlay.gameObject.SetActive (false);
		
		//UNFREEZING CAR WHEELS
		if(Motorcycle_Controller.Instance != null) {
		// The wheels are released only at GO, so the bike cannot move during the countdown.
		Motorcycle_Controller.Instance.UnFreezeWheels ();
		}

		// Turning this screen on is what starts the timer and control polling in Update.
		_GameScreen2.SetActive (true);
		_LoadScreen.SetActive(false);

		
		// Counts from 5 down past 4 by frame time, so it lasts about one second of scaled time.
		float alpha = 5.0f;
		while(alpha > 4f) {
			cG.alpha = alpha;
			
			alpha -= Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}

	
	}
	 public void Crashed()
	{
		// Crashes during pause are ignored. The _Crashed gate allows one crash sequence per load,
		// and only LoadLevelCoroutine resets it.
		if (_PausedScreen.activeSelf)
			return;
		
		if (!_Crashed) {
			_Crashed = true;
			StartCoroutine ("CrashedCoroutine");
		}
	}

	IEnumerator CrashedCoroutine()
	{

		_DeathCount++;

		_CrashedSubScreen.SetActive(false);
		_GameScreen1.SetActive(false);
		_GameScreen2.SetActive(false);

		_SFXSource.PlayOneShot (_CrashedClip);

		// Starts slow motion at 0.8 and lowers it each frame by half the frame time.
		// Time.deltaTime is itself scaled, so the ramp slows as it goes. Once at 0.3 or below it
		// stays there until something sets timeScale back.
		Time.timeScale = 0.8f;
		while(Time.timeScale > 0.3f) {
			Time.timeScale -= Time.deltaTime*0.5f;
			yield return new WaitForEndOfFrame();
		}

		//DEAD
		_CrashedScreen.SetActive(true);

		// failcount is static and goes back to 0 on every second crash. Each second crash enables
		// the checkpoint button and shows an ad, and after two finished levels the skip button.
		failcount += 1;
		_CrashedSubScreen.SetActive (true);
		if(failcount == 2)
		{
			Checkpoint.interactable=true;

			if (ADManager.Instance) 
			{
				ADManager.Instance.GamePlay ();
				ADManager.Instance.ShowBannerSmart();
			}
			failcount = 0;
		}

		// The skip button only appears on a crash where failcount has just wrapped to 0 and
		// skiplvlcount is exactly 2. That crash also resets skiplvlcount.
		if(skiplvlcount == 2)
		{
			if(failcount == 0)
			{
				skiplevelbutton.SetActive(true);
				skiplvlcount = 0;
			}
		}

		float t = 3;
		// Ends at once when the skip-level object is showing or any key is held; otherwise it
		// waits a frame and checks again.
		while (t > 0) {
			
			if (_SkipLevel.activeSelf || Input.anyKey)
				t = 0f;
			else {
				if (t <= 0.5f)
					yield break;
				
				yield return new WaitForEndOfFrame ();
			}
		}
		yield return null;
	}

	public void Finished()
	{
		
		if(m1 == true)
		{
			// The unlock only moves forward. With levelMax 4, finishing level 4 stores 5, while
			// finishing level 2 leaves it at 4.
			int levelMax = PlayerPrefs.GetInt ("levelMax");
			if (_LevelNumber >= levelMax) {
				PlayerPrefs.SetInt ("levelMax", _LevelNumber + 1);
				PlayerPrefs.Save ();
			}
		}

		if(m2 == true)
		{
			int levelMax1 = PlayerPrefs.GetInt ("levelMax1");
			if (_LevelNumber >= levelMax1) {
				PlayerPrefs.SetInt ("levelMax1", _LevelNumber + 1);
				PlayerPrefs.Save ();
			}
		}

		_GameScreen1.SetActive(false);
		_GameScreen2.SetActive(false);
		_WinScreen.SetActive(true);
		// Counts finished levels for the skip-button rule in CrashedCoroutine.
		skiplvlcount += 1;

		DeleteCheckpoint ();
		// A lower time replaces the stored best, and the first finish always stores one. Mode 1
		// and mode 2 levels have different numbers, so their "best" keys do not collide.
		if (PlayerPrefs.HasKey ("best" + _LevelNumber)) {
			if (_LevelTimer < PlayerPrefs.GetFloat ("best" + _LevelNumber)) {
				PlayerPrefs.SetFloat ("best" + _LevelNumber, _LevelTimer);
				PlayerPrefs.Save ();
			}
		} else {
			PlayerPrefs.SetFloat ("best" + _LevelNumber, _LevelTimer);
			PlayerPrefs.Save ();
		}
		
		// The time label stopped updating when _GameScreen2 was turned off, so this copies the
		// final race time.
		_WinLabel.text = "YOUR TIME: " + _TimeLabel.text;

		GameObject.Find ("PlayerCamera").transform.GetComponent<CameraController> ().enabled = true;

		if (ADManager.Instance) 
		{
			ADManager.Instance.GamePlay ();
			ADManager.Instance.ShowBannerSmart();
		}
	}



	public void LoadNextLevelButtonPress()
	{
		// Level 15 is the last of the mode 1 list, so this returns to selection instead of loading
		// 16, which is the first mode 2 level.
		if (_LevelNumber == 15) {
			_Overlay.gameObject.SetActive (true);
			_Overlay.canvasRenderer.SetAlpha (0.01f);
			_Overlay.CrossFadeAlpha (1.0f, 0f, false);
			LoadLevelSelect();
			ADManager.Instance.HideBannerSmart();
			ADManager.Instance.ShowBannerTopLeft();
		} else {
			LoadNextLevel();
		}
	}

	public void LoadNextLevel()
	{
		LoadNextLevel(true);
	}

	/// <summary>
	/// Same unlock rule as Finished, applied before the increment, so it credits the level just
	/// left.
	/// </summary>
	public void LoadNextLevel(bool finished)
	{
		DeleteCheckpoint ();
		_CrashedScreen.SetActive(false);
		_WinScreen.SetActive(false);

		if(m1 == true)
		{
			int levelMax = PlayerPrefs.GetInt ("levelMax");
			if (_LevelNumber >= levelMax) {
				PlayerPrefs.SetInt ("levelMax", _LevelNumber + 1);
				PlayerPrefs.Save ();
			}
		}

		if(m2 == true)
		{
			int levelMax1 = PlayerPrefs.GetInt ("levelMax1");
			if (_LevelNumber >= levelMax1) {
				PlayerPrefs.SetInt ("levelMax1", _LevelNumber + 1);
				PlayerPrefs.Save ();
			}
		}

		_LevelNumber += 1;

		// Past the last level it returns to selection. For example, with _NumberLevels 30,
		// finishing 30 makes 31, which fails the check.
		if (_LevelNumber < _NumberLevels + 1) {
			LoadLevel (_LevelNumber);
		} else {
			_Overlay.gameObject.SetActive (true);
			_Overlay.canvasRenderer.SetAlpha (0.01f);
			_Overlay.CrossFadeAlpha (1.0f, 0f, false);
			LoadLevelSelect();
		}
	}

	public void PausePressed()
	{
		// Pause is detected by timeScale being exactly 1. Any other value, including 0 while
		// paused, takes the resume branch and sets timeScale back to 1.
		if (Time.timeScale == 1f) {
			_PausedScreen.SetActive (true);
			_GameScreen1.SetActive (false);
			_GameScreen2.SetActive (false);

			if (ADManager.Instance) 
			{
				ADManager.Instance.GamePlay ();
				ADManager.Instance.ShowBannerSmart();
			}

			Time.timeScale = 0f;
		} else {
			if (ADManager.Instance) 
			{
				ADManager.Instance.HideBannerSmart();
			}

			_PausedScreen.SetActive (false);
			_GameScreen2.SetActive (true);
			Time.timeScale = 1f;
			_GameScreen1.SetActive(true);
		}
	}

	public void OnGround()
	{
		_IsOnGround = true;
	}

	public void OffGround()
	{
		_IsOnGround = false;
	}

	public void AccelerateStart() {
		if(Motorcycle_Controller.Instance != null) {
			Motorcycle_Controller.Instance.accelerate = true;
		}
	}

	public void AccelerateStop() {
		if(Motorcycle_Controller.Instance != null) {
			Motorcycle_Controller.Instance.accelerate = false;
		}
	}

	public void BrakeStart() {
		if(Motorcycle_Controller.Instance != null) {
			Motorcycle_Controller.Instance.brake = true;
		}
	}

	public void BrakeStop() {
		if(Motorcycle_Controller.Instance != null) {
			Motorcycle_Controller.Instance.brake = false;
		}
	}

	public void LeftStart() {
		if(Motorcycle_Controller.Instance != null) {
			Motorcycle_Controller.Instance.left = true;
			Motorcycle_Controller.Instance.leftORright = true;
		}
	}

	/// <summary>
	/// leftORright is shared by both directions, so releasing either one clears it even while the
	/// other is still held.
	/// </summary>
	public void LeftStop() {
		if(Motorcycle_Controller.Instance != null) {
			Motorcycle_Controller.Instance.left = false;
			Motorcycle_Controller.Instance.leftORright = false;
		}
	}

	public void RightStart() {
		if(Motorcycle_Controller.Instance != null) {
			Motorcycle_Controller.Instance.right = true;
			Motorcycle_Controller.Instance.leftORright= true;
		}
	}

	public void RightStop() {
		if(Motorcycle_Controller.Instance != null) {
			Motorcycle_Controller.Instance.right = false;
			Motorcycle_Controller.Instance.leftORright = false;
		}
	}

	IEnumerator FadeMusic (bool fadeIn) {

		if(fadeIn) {
			// Fade-in raises the volume by the frame time until it reaches 0.1, about 6 frames at
			// 60 fps. Fade-out lowers it the same way down to 0.
			while(_MusicAudioSource.volume < 0.1f) {
				_MusicAudioSource.volume += Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}
		} else {
			while(_MusicAudioSource.volume > 0f) {
				_MusicAudioSource.volume -= Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}
		}

		yield return null;
	}

	public void SoundButtonOn()
	{	
		_SFXSource.PlayOneShot (_ButtonClip);
		// AudioListener.volume is global, so this mutes or restores all audio, music included.
		AudioListener.volume = 1f;
	}
	
	public void SoundButtonOff()
	{	
		_SFXSource.PlayOneShot (_ButtonClip);
		AudioListener.volume = 0f;
	}

	public void PlayButtonSound()
	{
		_SFXSource.PlayOneShot (_ButtonClip);
	}

	/// <summary>
	/// Clears only the keys for the current _LevelNumber, so callers must run it before changing
	/// the level number. It also resets the death count.
	/// </summary>
	void DeleteCheckpoint() {
		_DeathCount = 0;
		PlayerPrefs.DeleteKey ("recording distance");
		PlayerPrefs.DeleteKey ("recording");
		PlayerPrefs.DeleteKey ("currentTime");
		PlayerPrefs.DeleteKey ("CheckPoint" + _LevelNumber);
		PlayerPrefs.DeleteKey ("CheckPointTime" + _LevelNumber);
		PlayerPrefs.Save ();
	}

	public void JumpStart() {
		if (Motorcycle_Controller.Instance != null) {
			Motorcycle_Controller.Instance.jump = true;
		}
	}

	public void JumpStop() {
		if (Motorcycle_Controller.Instance != null) {
			Motorcycle_Controller.Instance.jump = false;
		}
	}

	public void FinishedSound()
	{
		_SFXSource.PlayOneShot (_WinClip);
		if (m1) {
			// The effect is detached from the bike so it stays where it is. The timer screen is
			// hidden so the race time stops here, and the win screen follows after a 4.5 s delay.
			// Mode 2 does not call Finished from here.
			victoryeffects.transform.parent = null;
			victoryeffects.SetActive (true);
			_GameScreen2.SetActive (false);
			StartCoroutine ("mode1Finish");
		} 
		else if(m2) 
		{
			victoryeffects1.SetActive (true);
		}
	}

	/// <summary>
	/// The delay lets the win effect play before Finished shows the win screen.
	/// </summary>
	IEnumerator mode1Finish () {

		yield return new WaitForSeconds (4.5f);
		Finished ();
	}

	public void Mode1()
	{
		// LoadLevelSelect turns _ModeSelect on synchronously inside StartCoroutine. Hiding it
		// right after therefore wins, leaving the mode 1 level list on screen.
		_SFXSource.PlayOneShot (_ButtonClip);
		m1 = true;
		m2 = false;
		LoadLevelSelect();
		_ModeSelect.SetActive(false);
		Env.SetActive (false);
		_LevelSelect.SetActive(true);
	}

	public void Mode2()
	{
		_SFXSource.PlayOneShot (_ButtonClip);
		m1 = false;
		m2 = true;
		LoadLevelSelect1();
		_ModeSelect.SetActive(false);
		Env.SetActive (true);
		_LevelSelect1.SetActive(true);
	}

	public void ButtonFunction(string ButtonName)
	{
		//Main menu buttons
		_SFXSource.PlayOneShot (_ButtonClip);
		if (ButtonName == "Play") {
			adshow = true;
			// Panels are addressed by child index under canvas, so the order of the canvas
			// children is part of this method's contract.
			canvas.gameObject.transform.GetChild (2).gameObject.SetActive (false);
			canvas.gameObject.transform.GetChild (5).gameObject.SetActive (true);

		}
		if (ButtonName == "setting") {
			canvas.gameObject.transform.GetChild (2).gameObject.SetActive (false);
			canvas.gameObject.transform.GetChild (4).gameObject.SetActive (true);
		}
		if (ButtonName == "settingBack") {
			canvas.gameObject.transform.GetChild (4).gameObject.SetActive (false);
			canvas.gameObject.transform.GetChild (2).gameObject.SetActive (true);
		}
		if (ButtonName == "exit") {
			canvas.gameObject.transform.GetChild (2).gameObject.SetActive (false);
			canvas.gameObject.transform.GetChild (3).gameObject.SetActive (true);

			if (ADManager.Instance) 
			{
				// Calls ADManager's Exit alongside showing the exit confirmation panel; "yes" then
				// quits the application.
				ADManager.Instance.Exit ();
			}

		}
		if (ButtonName == "no") {
			canvas.gameObject.transform.GetChild (2).gameObject.SetActive (true);
			canvas.gameObject.transform.GetChild (3).gameObject.SetActive (false);
		}
		if (ButtonName == "yes") {
			Application.Quit ();
		}
		if (ButtonName == "rate") {
			// "rate" and "privacypolicy" open fixed external pages in the browser or store.
			Application.OpenURL ("https://play.google.com/store/apps/details?id=com.example.bikestunt");
		}

		if (ButtonName == "privacypolicy") {
			Application.OpenURL ("https://studio.example/privacy-policy.html");
		}
		//Level Back

		if (ButtonName == "LevelBack1") {
			canvas.gameObject.transform.GetChild (6).gameObject.SetActive (false);
			canvas.gameObject.transform.GetChild (5).gameObject.SetActive (true);
		}

		//Level Back

		if (ButtonName == "LevelBack2") {
			canvas.gameObject.transform.GetChild (7).gameObject.SetActive (false);
			canvas.gameObject.transform.GetChild (5).gameObject.SetActive (true);
		}

		//Mode select back
		if (ButtonName == "ModeBack") {
			canvas.gameObject.transform.GetChild (5).gameObject.SetActive (false);
			canvas.gameObject.transform.GetChild (2).gameObject.SetActive (true);
		}

		if (ButtonName == "Home") {

			if (ADManager.Instance) 
			{
				ADManager.Instance.HideBannerSmart ();
				ADManager.Instance.ShowBannerTopRight ();
				ADManager.Instance.ShowBannerTopLeft();
			}

			// Reloads the scene named "Loading". Instance fields start fresh, but the static mode
			// flags and counters keep their values.
			Application.LoadLevel ("Loading");
		}

	}

	public void FinishCall()
	{
		// Public entry to Finished. Mode 2 needs it because FinishedSound does not call Finished
		// in that mode.
		Finished ();
	}

}
