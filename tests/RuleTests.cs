/*
 * Exercises MenuManager's progress, best-time, timer, checkpoint, pause, last-level and
 * environment rules. Tests either set its fields and call its methods directly, or play real
 * frames through Race, Wait and Frame. They then check PlayerPrefs keys, labels, the bike's
 * position and which objects are active, each starting from the cleared prefs that Play's
 * constructor leaves.
 */
using System;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules and branches MenuManager's features rest on.
/// </summary>
public class RuleTests : Play {

	[Fact]
	public void ProgressRisesOnlyFromTheHighestLevelReachedInEachMode()
	{
		// Seeding levelMax at 5 means finishing or skipping level 3 must leave it alone, and only
		// finishing level 5 raises it to 6.
		PlayerPrefs.SetInt ("levelMax", 5);
		game.Do ("Mode1");
		menu._LevelNumber = 3;
		menu.FinishCall ();
		Assert.Equal (5, PlayerPrefs.GetInt ("levelMax"));
		menu._LevelNumber = 3;
		menu.LoadNextLevel ();
		Assert.Equal (5, PlayerPrefs.GetInt ("levelMax"));
		menu._LevelNumber = 5;
		menu.FinishCall ();
		Assert.Equal (6, PlayerPrefs.GetInt ("levelMax"));
		// levelMax1 is already 16 before any Mode2 finish. Finishing level 16 in Mode2 raises only
		// levelMax1, to 17.
		Assert.Equal (16, PlayerPrefs.GetInt ("levelMax1"));

		game.Do ("Mode2");
		menu._LevelNumber = 16;
		menu.FinishCall ();
		Assert.Equal (17, PlayerPrefs.GetInt ("levelMax1"));
		Assert.Equal (6, PlayerPrefs.GetInt ("levelMax"));
		game.Wait (0.2f);
		// After a short wait, the first two buttons of _LevelButtonsContainer1 are interactable
		// and the third is not.
		Assert.Equal (new[] { true, true, false }, Array.ConvertAll (new[] { 0, 1, 2 },
			i => menu._LevelButtonsContainer1.transform.GetChild (i).GetComponent<UnityEngine.UI.Button> ().interactable));
	}

	[Fact]
	public void ABestTimeIsReplacedOnlyByAFasterOne()
	{
		menu._LevelNumber = 4;
		// Each pair is a finish time and the expected best: 50 sets it, 60 is slower and keeps 50,
		// and 40 replaces it.
		foreach (var (time, best) in new[] { (50f, 50f), (60f, 50f), (40f, 40f) }) {
			menu._LevelTimer = time;
			menu.FinishCall ();
			Assert.Equal (best, PlayerPrefs.GetFloat ("best4"));
		}
	}

	[Fact]
	public void TheTimerShowsMinutesSecondsAndHundredths()
	{
		Race (1);
		// One Step is taken off so that the next frame brings the timer to 75.456 s, which is 1
		// min, 15 s and 45 hundredths.
		menu._LevelTimer = 75.456f - Game.Step;
		game.Frame ();
		Assert.Equal ("01:15:45", menu._TimeLabel.text);
	}

	[Fact]
	public void ASavedCheckpointSpawnsTheBikeAboveItAndADifferentLevelClearsIt()
	{
		Race (2);
		PlayerPrefs.SetString ("CheckPoint2", "Checkpoint");
		PlayerPrefs.SetFloat ("CheckPointTime2", 12.5f);
		// Restarting reads the checkpoint name and time that were saved just above.
		menu.PlayAgain ();
		game.Wait (2.2f);
		Assert.Equal ("(50.0, 12.0, 0.0)", Bike.transform.position.ToString ());
		Assert.Equal ("00:12:50", menu._TimeLabel.text);
		Assert.False (GameObject.Find ("Checkpoint").GetComponent<Collider> ().enabled);

		// Loading another level must delete both of level 2's checkpoint keys.
		menu.LoadLevel (3);
		game.Frame ();
		Assert.False (PlayerPrefs.HasKey ("CheckPoint2") || PlayerPrefs.HasKey ("CheckPointTime2"));
	}

	[Fact]
	public void ACrashIsIgnoredWhilePaused()
	{
		Race (1);
		menu.PausePressed ();
		menu.Crashed ();
		game.Frame ();
		Assert.False (menu._Crashed);
		Assert.Equal (0f, Time.timeScale);
	}

	[Fact]
	public void TheLastLevelOfEachModeGoesBackToTheLevelSelect()
	{
		// Levels 15 and 30 close Mode1 and Mode2. Going on from either must show the mode select
		// and leave no bike clone.
		foreach (var (level, mode) in new[] { (15, "Mode1"), (30, "Mode2") }) {
			Race (level, mode);
			menu.FinishCall ();
			menu.LoadNextLevelButtonPress ();
			game.Wait (0.2f);
			Assert.True (menu._ModeSelect.activeSelf && !menu._LoadScreen.activeSelf);
			Assert.False (GameObject.Find ("MotoCS(Clone)"));
		}
	}

	[Fact]
	public void TheWheelsStayFrozenUntilGo()
	{
		game.Do ("LoadLevel 1");
		game.Wait (2.2f);
		// Throttle is held from 2.2 s. The bike is still at 4.7 s but has moved by 5.3 s.
		Bike.accelerate = true;
		game.Wait (2.5f);
		Assert.Equal (0f, Bike.transform.position.x);
		game.Wait (0.6f);
		Assert.True (Bike.transform.position.x > 0f);
	}

	[Fact]
	public void Mode2DressesTheLevelInOneWholeEnvironmentSet()
	{
		game.Do ("Mode2");
		game.Do ("LoadLevel 16");
		// The skybox's index chooses a set. Set 1, for example, must use Envtex 6 to 11 and
		// M2Ramptex[1].
		int set = Array.IndexOf (menu.sky, RenderSettings.skybox);
		Assert.InRange (set, 0, 2);
		for (int i = 0; i < 6; i++)
			Assert.Same (menu.Envtex[set * 6 + i], menu.EnvMaterial[i].mainTexture);
		foreach (Material ramp in menu.M2Rampmaterial)
			Assert.Same (menu.M2Ramptex[set], ramp.mainTexture);
	}
}
