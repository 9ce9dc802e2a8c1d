/*
 * Checks MenuManager's behaviour by driving it through Game: lines through game.Do, fixed-step
 * time through game.Wait and game.Frame, and direct calls on menu. Assertions read panels, labels,
 * PlayerPrefs, Time.timeScale, ADManager's counters, the stub AudioSource's last clip and
 * Application.url. The members game, menu, Bike, Race and Labels are not declared here and come
 * from the Play base class. Since a reload rebuilds the scene, a test reads menu again after the
 * reloading frame rather than keeping an old reference.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// One test a feature of MenuManager, played as the example plays it.
/// </summary>
public class MenuManagerTests : Play {

	[Fact]
	public void StartUpSetsFirstLaunchProgressAndShowsTheMainMenu()
	{
		Assert.Same (menu, MenuManager.Instance);
		// These first-launch values match LevelButtonScript's unlock rule: only level 1 in the
		// first mode and level 16 in the second start pressable.
		Assert.Equal (1, PlayerPrefs.GetInt ("levelMax"));
		Assert.Equal (16, PlayerPrefs.GetInt ("levelMax1"));
		Assert.True (menu._MainMenu.activeSelf);
		game.Wait (0.5f);
		Assert.InRange (menu._MusicAudioSource.volume, 0.1f, 0.12f);

		// PlayerPrefs outlives the new Game, so this checks that start-up keeps an existing value
		// rather than resetting it.
		PlayerPrefs.SetInt ("levelMax", 7);
		game = new Game ();
		Assert.Equal (7, PlayerPrefs.GetInt ("levelMax"));
	}

	[Fact]
	public void MainMenuButtonsSwitchPanelsWithAClick()
	{
		Transform canvas = menu.canvas.transform;
		// Each tuple holds a command, the canvas child index expected to be shown after it and the
		// index expected to be hidden. The indices follow Build's panel order.
		foreach (var (press, shows, hides) in new[] { ("ButtonFunction Play", 5, 2), ("Mode1", 6, 2), ("ButtonFunction LevelBack1", 5, 6),
				("Mode2", 7, 2), ("ButtonFunction LevelBack2", 5, 7), ("ButtonFunction ModeBack", 2, 5), ("ButtonFunction setting", 4, 2),
				("ButtonFunction settingBack", 2, 4), ("ButtonFunction exit", 3, 2), ("ButtonFunction no", 2, 3) }) {
			// Cleared so each step must play the click itself.
			menu._SFXSource.lastOneShot = null;
			game.Do (press);
			Assert.True (canvas.GetChild (shows).gameObject.activeSelf, press);
			Assert.False (canvas.GetChild (hides).gameObject.activeSelf, press);
			Assert.Same (menu._ButtonClip, menu._SFXSource.lastOneShot);
		}
		// Exactly one full-screen ad request is expected across all the presses above.
		Assert.Equal (1, ADManager.Instance.adsAsked);
		menu.ButtonFunction ("rate");
		Assert.Contains ("details?id=", Application.url);
		menu.ButtonFunction ("privacypolicy");
		Assert.Contains ("privacy-policy", Application.url);

		MenuManager before = menu;
		menu.ButtonFunction ("Home");
		Assert.Equal (new[] { "TopLeft", "TopRight" }, ADManager.Instance.banners.OrderBy (b => b));
		game.Frame ();
		// A new instance after the frame shows that Home went through Application.LoadLevel and
		// the scene was rebuilt.
		Assert.NotSame (before, menu);
		Assert.True (menu._MainMenu.activeSelf);

		menu.ButtonFunction ("yes");
		Assert.True (Application.quit);
	}

	[Fact]
	public void ModeSelectListsTheLevelsOfTheMode()
	{
		foreach (var (mode, list, buttons, first) in new[] { ("Mode1", menu._LevelSelect, menu._LevelButtonsContainer, 1),
				("Mode2", menu._LevelSelect1, menu._LevelButtonsContainer1, 16) }) {
			game.Do (mode);
			game.Wait (0.2f);
			Assert.Equal (first == 1, MenuManager.m1);
			Assert.Equal (first == 16, MenuManager.m2);
			Assert.Equal (first == 16, menu.Env.activeSelf);
			Assert.True (list.activeSelf && !menu._ModeSelect.activeSelf);
			// Each mode lists 15 buttons: 1 to 15 for the first mode, 16 to 30 for the second.
			Assert.Equal (Enumerable.Range (first, 15).Select (n => n.ToString ()), Labels (buttons));
		}
	}

	[Fact]
	public void ALevelButtonLoadsItsLevelOnlyWhenUnlocked()
	{
		game.Do ("Mode1");
		game.Wait (0.2f);
		// Level 2 is locked on a fresh start, where levelMax is 1. PressLevel therefore skips it
		// and no load screen appears.
		game.Do ("level 2");
		Assert.False (menu._LoadScreen.activeSelf);
		game.Do ("level 1");
		Assert.True (menu._LoadScreen.activeSelf);
		game.Wait (2.2f);
		Assert.Equal ("Level 1", menu._LevelLabel.text);
	}

	[Fact]
	public void LoadingALevelSpawnsTheBikeAndCountsDown()
	{
		game.Do ("Mode1");
		game.Do ("LoadLevel 3");
		Assert.Equal ("LOADING", menu._LoadingLabel.text);
		Assert.Contains (RenderSettings.skybox, menu.sky);
		game.Wait (2.2f);
		// Exactly one active object tagged Level should remain: the clone, not the prefab.
		Assert.Equal ("Level3(Clone)", GameObject.FindGameObjectsWithTag ("Level").Single ().name);
		Assert.Equal (0f, Bike.transform.position.x);
		Assert.Equal ("Level 3", menu._LevelLabel.text);
		Assert.Equal ("Distance To Finish: 100m", menu._DistanceLabel.text);
		// The countdown steps once per second: "3", "2", "1" with the click sound, then "GO" with
		// the countdown clip.
		Assert.Equal ("3", menu._LoadingLabel.text);
		foreach (string count in new[] { "2", "1" }) {
			game.Wait (1f);
			Assert.Equal (count, menu._LoadingLabel.text);
			Assert.Same (menu._ButtonClip, menu._SFXSource.lastOneShot);
		}
		Assert.Equal ("00:00:00", menu._TimeLabel.text);
		game.Wait (1f);
		Assert.Equal ("GO", menu._LoadingLabel.text);
		Assert.Same (menu._CountDownClip, menu._SFXSource.lastOneShot);
		Assert.True (menu._GameScreen2.activeSelf && !menu._LoadScreen.activeSelf);

		Motorcycle_Controller old = Bike;
		menu.LoadLevel (4);
		game.Wait (2.2f);
		// Object's bool conversion is false once the old bike has been destroyed by the reload.
		Assert.False (old);
		Assert.Equal ("Level4(Clone)", GameObject.FindGameObjectsWithTag ("Level").Single ().name);
	}

	[Fact]
	public void TheHudCountsTimeWhileRacingAndShowsTheDistance()
	{
		Race (1);
		float start = menu._LevelTimer;
		game.Wait (1f);
		Assert.InRange (menu._LevelTimer - start, 0.99f, 1.01f);
		Assert.StartsWith ("00:01:", menu._TimeLabel.text);
		menu.PausePressed ();
		game.Wait (1f);
		// While paused, timeScale 0 makes every deltaTime 0, so the time label cannot advance.
		Assert.StartsWith ("00:01:", menu._TimeLabel.text);
		menu.PausePressed ();

		Bike.transform.position = new Vector3 (30f, 20f, 0f);
		game.Frame ();
		Assert.Equal ("Distance To Finish: 70m", menu._DistanceLabel.text);
	}

	[Fact]
	public void KeysAndButtonsRideTheBike()
	{
		Race (1);
		game.Do ("press W");
		game.Wait (1f);
		float x = Bike.transform.position.x;
		Assert.True (x > 1f);
		// At 10 per second squared for 60 frames, the speed reaches 10 and x comes to about 5,
		// which leaves about 95m on the label.
		Assert.Equal ("Distance To Finish: " + Mathf.RoundToInt (100f - x) + "m", menu._DistanceLabel.text);
		game.Do ("release W");
		Assert.False (Bike.accelerate);
		game.Do ("press S");
		game.Wait (2f);
		x = Bike.transform.position.x;
		game.Wait (0.5f);
		// Braking at 20 per second squared stops a speed of 10 in half a second, so after two
		// seconds the bike stands still.
		Assert.Equal (x, Bike.transform.position.x);
		game.Do ("release S");
		Assert.False (Bike.brake);
		game.Do ("press A");
		// Holding A leans the body by the controller's +20 degrees; releasing it sets the lean
		// back to 0.
		Assert.Equal (20f, Bike.body.transform.localEulerAngles.z);
		game.Do ("release A");
		Assert.Equal (0f, Bike.body.transform.localEulerAngles.z);
		game.Do ("press Space");
		game.Wait (0.3f);
		// Rising at 6 against 9.81 of gravity, the bike is about 1.4 high after 0.3 s and lands
		// after about 1.2 s of flight. Landing snaps y back to the ground height of 0.
		Assert.True (Bike.transform.position.y > 0.5f && !Bike.jump && !menu._IsOnGround);
		game.Wait (1.5f);
		Assert.True (Bike.transform.position.y == 0f && menu._IsOnGround);

		foreach (var (start, stop, flag) in new (Action, Action, Func<bool>)[] {
				(menu.AccelerateStart, menu.AccelerateStop, () => Bike.accelerate), (menu.BrakeStart, menu.BrakeStop, () => Bike.brake),
				(menu.LeftStart, menu.LeftStop, () => Bike.left && Bike.leftORright), (menu.RightStart, menu.RightStop, () => Bike.right && Bike.leftORright),
				(menu.JumpStart, menu.JumpStop, () => Bike.jump) }) {
			// The on-screen buttons set and clear the same flags directly, with no frame in
			// between.
			start ();
			Assert.True (flag ());
			stop ();
			Assert.False (flag ());
		}
	}

	[Fact]
	public void PauseStopsTimeAndResumesByButtonOrEscape()
	{
		Race (1);
		menu.PausePressed ();
		Assert.True (menu._PausedScreen.activeSelf && !menu._GameScreen1.activeSelf && !menu._GameScreen2.activeSelf);
		Assert.Equal (0f, Time.timeScale);
		Assert.Equal (1, ADManager.Instance.adsAsked);
		menu.PausePressed ();
		Assert.Equal (1f, Time.timeScale);

		game.Do ("press Escape");
		// Host.Frame clears key-down edges after one frame, so each press counts once. The first
		// Escape pauses and the second resumes.
		game.Do ("release Escape");
		Assert.True (menu._PausedScreen.activeSelf);
		game.Do ("press Escape");
		Assert.False (menu._PausedScreen.activeSelf);
		Assert.True (menu._GameScreen2.activeSelf);
		Assert.Equal (1f, Time.timeScale);
	}

	[Fact]
	public void RestartReloadsTheLevelAndAHeldRestartClearsTheCheckpoint()
	{
		Race (2);
		// With a stored checkpoint, the restarted bike is expected at the level's Checkpoint
		// object, at x 50.
		PlayerPrefs.SetString ("CheckPoint2", "Checkpoint");
		menu.Checkpoint.interactable = true;
		game.Do ("press R");
		Assert.False (menu.Checkpoint.interactable);
		game.Do ("release R");
		game.Wait (5.2f);
		Assert.Equal ("Level 2", menu._LevelLabel.text);
		Assert.Equal (50f, Bike.transform.position.x);

		menu.RestartButtonStart ();
		menu.RestartButtonEnd ();
		game.Frame ();
		Assert.True (menu._LoadScreen.activeSelf);
		game.Wait (5.2f);

		menu.RestartButtonStart ();
		game.Wait (1.1f);
		menu.RestartButtonEnd ();
		// A restart held for over a second deletes the stored checkpoint, so the reloaded bike
		// starts at x 0.
		Assert.False (PlayerPrefs.HasKey ("CheckPoint2"));
		Assert.True (menu._LoadScreen.activeSelf);
		game.Wait (2.2f);
		Assert.Single (GameObject.FindGameObjectsWithTag ("Level"));
		Assert.Equal (0f, Bike.transform.position.x);
	}

	[Fact]
	public void EverySecondCrashMakesTheCheckpointButtonPressable()
	{
		Race (1);
		menu.Crashed ();
		// Two crashes in a row are expected to play the crash clip and slow time below 1 without
		// unlocking the checkpoint.
		menu.Crashed ();
		Assert.True (Time.timeScale < 1f);
		Assert.Same (menu._CrashedClip, menu._SFXSource.lastOneShot);
		game.Wait (2.5f);
		Assert.True (menu._CrashedScreen.activeSelf);
		Assert.False (menu.Checkpoint.interactable);

		menu.Restart ();
		game.Wait (5.2f);
		menu.Crashed ();
		game.Wait (2.5f);
		// After a restart, a further crash is expected to make the Checkpoint button pressable.
		Assert.True (menu.Checkpoint.interactable);
		Assert.Equal (1, ADManager.Instance.adsAsked);

		foreach (int level in new[] { 2, 3 }) {
			menu.FinishCall ();
			menu.LoadNextLevelButtonPress ();
			game.Wait (5.2f);
			Assert.Equal ("Level " + level, menu._LevelLabel.text);
		}
		menu.Crashed ();
		game.Wait (2.5f);
		menu.Restart ();
		game.Wait (5.2f);
		menu.Crashed ();
		game.Wait (2.5f);
		// After the finish, next-level, crash and restart sequence above, the skip button is
		// expected to be shown.
		Assert.True (menu.skiplevelbutton.activeSelf);
	}

	[Fact]
	public void FinishingInMode1UnlocksTheNextLevelAndShowsTheTime()
	{
		Race (1);
		float x = Bike.transform.position.x;
		menu.FinishedSound ();
		float time = menu._LevelTimer;
		string shown = menu._TimeLabel.text;
		Assert.Same (menu._WinClip, menu._SFXSource.lastOneShot);
		// The bike is moved after finishing, and the victory effects must still sit at its x from
		// the moment of finishing.
		Bike.transform.position = new Vector3 (40f, 0f, 0f);
		game.Wait (4.4f);
		Assert.True (menu.victoryeffects.activeSelf);
		Assert.Equal (x, menu.victoryeffects.transform.position.x);
		// The win screen is expected to be still hidden at 4.4 seconds and shown by 4.6.
		Assert.False (menu._WinScreen.activeSelf);
		game.Wait (0.2f);
		Assert.True (menu._WinScreen.activeSelf);
		Assert.Equal (2, PlayerPrefs.GetInt ("levelMax"));
		Assert.Equal (time, PlayerPrefs.GetFloat ("best1"));
		Assert.Equal ("YOUR TIME: " + shown, menu._WinLabel.text);
		Assert.True (GameObject.Find ("PlayerCamera").GetComponent<CameraController> ().enabled);
		Assert.Equal (1, ADManager.Instance.adsAsked);
	}

	[Fact]
	public void NextLevelAndSkipLoadTheFollowingLevel()
	{
		Race (1);
		menu.FinishCall ();
		menu.LoadNextLevelButtonPress ();
		game.Wait (2.2f);
		Assert.Equal ("Level 2", menu._LevelLabel.text);
		menu.skiplevelbutton.SetActive (true);
		menu.SkipLevel ();
		Assert.False (menu.skiplevelbutton.activeSelf);
		Assert.Equal (3, PlayerPrefs.GetInt ("levelMax"));
		game.Wait (2.2f);
		Assert.Equal ("Level 3", menu._LevelLabel.text);
	}

	[Fact]
	public void BackToTheMenusRemovesTheBikeAndRestartsTime()
	{
		Race (1);
		menu.PausePressed ();
		menu.LoadMainMenu ();
		Assert.True (menu._MainMenu.activeSelf && !menu._PausedScreen.activeSelf);
		Assert.Equal (1f, Time.timeScale);
		game.Wait (0.5f);
		// GameObject.Find returns only active objects, so null here means no bike clone is left in
		// the scene.
		Assert.False (GameObject.Find ("MotoCS(Clone)"));
		Assert.True (menu._MusicAudioSource.volume >= 0.1f);

		Race (16, "Mode2");
		menu.LoadLevelSelect1 ();
		game.Wait (0.2f);
		Assert.True (menu._ModeSelect.activeSelf && !menu._GameScreen2.activeSelf);
		// The list still holds exactly 15 buttons after returning from a race, not a second set.
		Assert.Equal (15, menu._LevelButtonsContainer1.transform.childCount);
		Assert.False (GameObject.Find ("MotoCS(Clone)"));
	}

	[Fact]
	public void SoundButtonsClickAndSetTheVolume()
	{
		menu.SoundButtonOff ();
		// Each sound button sets the global AudioListener.volume to 0 or 1 and plays the click.
		Assert.Equal (0f, AudioListener.volume);
		Assert.Same (menu._ButtonClip, menu._SFXSource.lastOneShot);
		menu._SFXSource.lastOneShot = null;
		menu.SoundButtonOn ();
		Assert.Equal (1f, AudioListener.volume);
		Assert.Same (menu._ButtonClip, menu._SFXSource.lastOneShot);
	}
}
