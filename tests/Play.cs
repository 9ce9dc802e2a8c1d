using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

/// <summary>
/// Each test plays in a new scene of the example, from a first launch.
/// </summary>
public abstract class Play {
	protected Game game;
	protected MenuManager menu => game.menu;
	protected static Motorcycle_Controller Bike => Motorcycle_Controller.Instance;

	protected Play()
	{
		PlayerPrefs.DeleteAll ();
		Time.timeScale = 1f;
		MenuManager.m1 = MenuManager.m2 = false;
		MenuManager.failcount = MenuManager.skiplvlcount = 0;
		Application.quit = false;
		game = new Game ();
	}

	/// Picks the mode, loads the level and plays through the countdown.
	protected void Race(int level, string mode = "Mode1")
	{
		game.Do (mode);
		game.Do ("LoadLevel " + level);
		game.Wait (5.2f);
	}

	protected static string[] Labels(GameObject list) => list.transform.Cast<Transform> ().Select (Game.Caption).ToArray ();
}
