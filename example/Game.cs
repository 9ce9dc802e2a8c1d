/*
 * Builds a scene of empty GameObjects, wires them into MenuManager's public fields and then
 * advances it in fixed frames through Host.Frame. Main reads console lines, passes each to Do and
 * prints Show's summary, or the innermost error message. Do turns a line into a key press or
 * release, a level button click, a wait, or a reflected call on MenuManager, and then plays one
 * frame. When code asks Application.LoadLevel for a scene, Frame clears everything and runs Build
 * again, so menu then refers to a new MenuManager. Show reports what is visible and resets the
 * last sound and URL, so each report holds only what happened since the previous one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Does the host's part for MenuManager: builds the scene its fields expect, with blank placeholders
/// for all art, plays frames of game time and takes typed lines. The tests play through it too.
/// </summary>
public class Game {
	/// <summary>
	/// Each frame lasts this many seconds of game time before Time.timeScale applies. Wait (1f)
	/// therefore plays RoundToInt (60) = 60 frames.
	/// </summary>
	public const float Step = 1f / 60f;
	/// <summary>
	/// Build replaces this on every scene rebuild. A reference taken before a reload then points at
	/// the destroyed instance.
	/// </summary>
	public MenuManager menu;

	public Game()
	{
		// Host's lists are static. Without this, a second Game in the same process would find the
		// earlier Game's objects and prefabs still registered.
		Host.Clear ();
		Build ();
		// Host calls Start and the first Update only inside a frame, so the first Show already
		// reflects MenuManager's start-up.
		Frame ();
	}

	public static void Main()
	{
		var game = new Game ();
		Console.WriteLine (game.Show ());
		string line;
		// The loop stops at end of input, or once Application.Quit has set quit.
		while (!Application.quit && (line = Console.ReadLine ()) != null) {
			try {
				game.Do (line);
				Console.WriteLine ("> " + line + "\n" + game.Show ());
			} catch (Exception e) {
				// MethodInfo.Invoke wraps exceptions from MenuManager in a
				// TargetInvocationException, so the inner exception carries the real message.
				Console.WriteLine ("> " + line + "\nerror: " + (e.InnerException ?? e).Message);
			}
		}
	}

	void Build()
	{
		// In the stub, AddComponent on an active object outside the prefabs runs Awake at once.
		// ADManager.Instance is therefore set before MenuManager is added.
		new GameObject ("ADManager").AddComponent<ADManager> ();
		// Starts disabled; the finishing test expects it to be enabled afterwards.
		new GameObject ("PlayerCamera").AddComponent<CameraController> ().enabled = false;
		// MenuManager's Awake runs here, before any field below is assigned. Only its Start, on
		// the first Frame, sees the wired scene.
		menu = new GameObject ("MenuManager").AddComponent<MenuManager> ();
		menu._NumberLevels = 30;

		// The canvas children in the order ButtonFunction names them, then the race screens.
		GameObject canvas = menu.canvas = new GameObject ("Canvas");
		// Position matters: the tests read canvas.GetChild (2) as MainMenu, 3 as Exit, 4 as
		// Settings, 5 as ModeSelect, 6 as LevelSelect and 7 as LevelSelect1. Inserting a panel
		// above these shifts every index.
		menu._LoadScreen = Panel (canvas, "LoadScreen", false);
		menu._Overlay = Panel (canvas, "Overlay", false).AddComponent<Image> ();
		menu._MainMenu = Panel (canvas, "MainMenu", true);
		// Exit and Settings are kept in no field of menu.
		Panel (canvas, "Exit", false);
		Panel (canvas, "Settings", false);
		menu._ModeSelect = Panel (canvas, "ModeSelect", false);
		menu._LevelSelect = Panel (canvas, "LevelSelect", false);
		menu._LevelSelect1 = Panel (canvas, "LevelSelect1", false);
		menu._GameScreen1 = Panel (canvas, "GameScreen1", false);
		menu._GameScreen2 = Panel (canvas, "GameScreen2", false);
		menu._PausedScreen = Panel (canvas, "PausedScreen", false);
		menu._WinScreen = Panel (canvas, "WinScreen", false);
		menu._CrashedScreen = Panel (canvas, "CrashedScreen", false);
		menu._SkipLevel = Panel (canvas, "SkipLevel", false);
		// Both lists are named "Levels". PressLevel only looks in the one that is active in the
		// hierarchy.
		menu._LevelButtonsContainer = Panel (menu._LevelSelect, "Levels", true);
		menu._LevelButtonsContainer1 = Panel (menu._LevelSelect1, "Levels", true);
		menu._ScrollRect = menu._LevelSelect.AddComponent<ScrollRect> ();
		menu._LoadingImage = Panel (menu._LoadScreen, "LoadingImage", false);
		menu._LoadingLabel = Label (menu._LoadScreen);
		menu._GameScreen1.AddComponent<CanvasGroup> ();
		menu._LevelLabel = Label (menu._GameScreen1);
		menu._TimeLabel = Label (menu._GameScreen2);
		menu._DistanceLabel = Label (menu._GameScreen2);
		menu._WinLabel = Label (menu._WinScreen);
		menu._CrashedSubScreen = Panel (menu._CrashedScreen, "CrashedSubScreen", false);
		// The Checkpoint button starts locked; the crash tests expect crashes to unlock it.
		menu.Checkpoint = Panel (menu._CrashedSubScreen, "CheckpointButton", true).AddComponent<Button> ();
		menu.Checkpoint.interactable = false;
		menu.skiplevelbutton = Panel (menu._CrashedSubScreen, "SkipLevelButton", false);
		// A null parent makes these root objects outside the canvas. Walk never reaches them, so
		// Show lists them separately.
		menu.Env = Panel (null, "Env", false);
		menu.victoryeffects = Panel (null, "VictoryEffects", false);
		menu.victoryeffects1 = Panel (null, "VictoryEffects1", false);

		GameObject audio = new GameObject ("Audio");
		menu._SFXSource = audio.AddComponent<AudioSource> ();
		menu._MusicAudioSource = audio.AddComponent<AudioSource> ();
		// Music starts silent; the start-up test expects it near 0.1 after half a second.
		menu._MusicAudioSource.volume = 0f;
		menu._ButtonClip = new AudioClip { name = "click" };
		menu._CountDownClip = new AudioClip { name = "go" };
		menu._CrashedClip = new AudioClip { name = "crash" };
		menu._WinClip = new AudioClip { name = "win" };
		// Blank<Material> (6) yields objects named Material0 to Material5.
		menu.sky = Blank<Material> (6);
		menu.Envtex = Blank<Texture> (18);
		menu.M2Ramptex = Blank<Texture> (3);
		menu.EnvMaterial = Blank<Material> (6);
		menu.M2Rampmaterial = Blank<Material> (3);

		// Prefabs, kept out of the scene until they are instantiated.
		GameObject button = menu._LevelButtonPrefab = Host.Prefab ("LevelButton");
		// The Label child is added first, so GetChild (0) is the Text that Caption and
		// LevelButtonScript read.
		button.AddComponent<Button> ();
		Label (button);
		button.AddComponent<LevelButtonScript> ();

		// Host.Prefab marks the object as an asset, so it is never active in the hierarchy. Its
		// Motorcycle_Controller therefore gets no Awake, and Instance is set only by clones.
		GameObject moto = menu._MotoPrefab = Host.Prefab ("MotoCS");
		GameObject body = Panel (moto, "body", true);
		Panel (body, "ParachuteMan", true);
		// Instantiate remaps references inside the copied hierarchy, so each clone's body points
		// at its own child.
		moto.AddComponent<Motorcycle_Controller> ().body = body;

		// Blank levels along +x: Start at 0, a checkpoint halfway up a ramp, the finish 100 ahead.
		for (int n = 1; n <= menu._NumberLevels; n++) {
			// Levels are named Level1 to Level30, and Resources.Load serves them under those
			// names.
			GameObject level = Host.Prefab ("Level" + n);
			level.tag = "Level";
			Panel (level, "Start", true);
			// The tests expect a bike restarted from a stored checkpoint to stand at x 50.
			Panel (level, "Checkpoint", true).AddComponent<Collider> ().transform.position = new Vector3 (50f, 10f, 0f);
			GameObject finish = Panel (level, "Finish", true);
			finish.tag = "Finish";
			// The tests read the distance label as 100m with the bike at x 0, and as 70m at x 30.
			finish.transform.position = new Vector3 (100f, 50f, 0f);
		}
	}

	/// <summary>
	/// SetParent with false keeps the local position. The `if (parent)` check uses Object's bool
	/// conversion, so null leaves a root object.
	/// </summary>
	static GameObject Panel(GameObject parent, string name, bool shown)
	{
		GameObject panel = new GameObject (name);
		if (parent)
			panel.transform.SetParent (parent.transform, false);
		panel.SetActive (shown);
		return panel;
	}

	static Text Label(GameObject parent) => Panel (parent, "Label", true).AddComponent<Text> ();

	/// <summary>
	/// For example, Blank&lt;Texture&gt; (3) gives Texture0, Texture1 and Texture2.
	/// </summary>
	static T[] Blank<T>(int count) where T : UnityEngine.Object, new() => Enumerable.Range (0, count).Select (i => new T { name = typeof(T).Name + i }).ToArray ();

	/// One frame; a scene that Application.LoadLevel asked for is built again.
	public void Frame()
	{
		Host.Frame (Step);
		// This is checked only after the whole frame has run on the old scene. PlayerPrefs, Time
		// and Input survive the rebuild.
		if (Application.levelToLoad != null) {
			// Cleared before rebuilding, so the next Frame does not rebuild again.
			Application.levelToLoad = null;
			Host.Clear ();
			// No frame follows the rebuild here. The new MonoBehaviours get Start on the next
			// Frame.
			Build ();
		}
	}

	public void Wait(float seconds)
	{
		// Rounds to whole frames: 0.5 gives 30 and 2.2 gives 132. At timeScale 0 the frames still
		// run but add no game time.
		for (int i = Mathf.RoundToInt (seconds / Step); i > 0; i--)
			Frame ();
	}

	/// "NAME [ARG]" calls MenuManager's method, "level N" presses a level button, "press KEY" and
	/// "release KEY" hold and let go of a key, "wait S" plays S seconds; then one frame.
	public void Do(string line)
	{
		// Splits into at most two parts, so the argument keeps any inner spaces.
		string[] words = line.Split (' ', 2, StringSplitOptions.RemoveEmptyEntries);
		// A blank line does nothing and plays no frame.
		if (words.Length == 0)
			return;
		string arg = words.Length > 1 ? words[1].Trim () : null;
		if (words[0] == "wait") {
			// The invariant culture makes "0.5" parse the same everywhere. Wait returns without
			// the extra frame that other commands get.
			Wait (float.Parse (arg, CultureInfo.InvariantCulture));
			return;
		}
		// Key names are parsed ignoring case, so "press w" works. An unknown name throws.
		if (words[0] == "press")
			Host.Press (Enum.Parse<KeyCode> (arg, true));
		else if (words[0] == "release")
			Host.Release (Enum.Parse<KeyCode> (arg, true));
		else if (words[0] == "level")
			PressLevel (arg);
		else {
			// Matches only public instance methods declared on MenuManager itself, by name and by
			// parameter count (0 without an argument, 1 with one). Among same-count overloads the
			// first one found wins.
			MethodInfo method = typeof(MenuManager).GetMethods (BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
				.FirstOrDefault (m => m.Name == words[0] && m.GetParameters ().Length == (arg == null ? 0 : 1));
			if (method == null)
				throw new ArgumentException ("no such command: " + line);
			// For example, "LoadLevel 3" calls LoadLevel with Convert.ChangeType ("3", int) = 3. A
			// type that is not IConvertible throws.
			method.Invoke (menu, arg == null ? null : new[] { Convert.ChangeType (arg, method.GetParameters ()[0].ParameterType, CultureInfo.InvariantCulture) });
		}
		Frame ();
	}

	/// Presses the button of that level in the list shown, as a click would: not when it is locked.
	void PressLevel(string number)
	{
		foreach (GameObject list in new[] { menu._LevelButtonsContainer, menu._LevelButtonsContainer1 })
			if (list.activeInHierarchy)
				foreach (Transform child in list.transform) {
					Button button = child.GetComponent<Button> ();
					// A locked button is skipped, as a click on a non-interactable button does
					// nothing.
					if (Caption (child) == number && button.interactable)
						button.onClick.Invoke ();
				}
	}

	/// The text of a button's label.
	public static string Caption(Transform button) => button.GetChild (0).GetComponent<Text> ().text;

	/// What a player would see: the shown panels and labels, the bike, the banners, a sound, a URL.
	public string Show()
	{
		var shown = new List<string> ();
		Walk (menu.canvas.transform, shown);
		foreach (GameObject effect in new[] { menu.Env, menu.victoryeffects, menu.victoryeffects1 })
			if (effect && effect.activeInHierarchy)
				shown.Add (effect.name);
		string text = "shown: " + string.Join (" ", shown);
		// The bool conversion is false once Kill marks the bike destroyed, so a removed bike is
		// left out.
		if (Motorcycle_Controller.Instance)
			text += "\nbike: " + Motorcycle_Controller.Instance.transform.position;
		if (Time.timeScale != 1f)
			text += "\ntime scale: " + Time.timeScale.ToString ("0.00", CultureInfo.InvariantCulture);
		// Sorted because a HashSet has no fixed order.
		text += "\nbanners: " + string.Join (" ", ADManager.Instance.banners.OrderBy (b => b)) + "; ads asked: " + ADManager.Instance.adsAsked;
		if (menu._SFXSource.lastOneShot)
			text += "\nsound: " + menu._SFXSource.lastOneShot.name;
		if (Application.url != null)
			text += "\nurl: " + Application.url;
		// Both are reset after reading, so the next Show reports only a newer sound or URL.
		menu._SFXSource.lastOneShot = null;
		Application.url = null;
		return text;
	}

	static void Walk(Transform parent, List<string> shown)
	{
		// Skips panels that are not active themselves, together with their subtrees. Buttons and
		// labels end the descent; plain panels are named and then walked.
		foreach (Transform child in parent) {
			GameObject panel = child.gameObject;
			if (!panel.activeSelf)
				continue;
			Button button = panel.GetComponent<Button> ();
			Text label = panel.GetComponent<Text> ();
			if (button)
				shown.Add ("[" + (child.childCount > 0 ? Caption (child) : panel.name) + (button.interactable ? "]" : " locked]"));
			else if (label)
				shown.Add ("\"" + label.text + "\"");
			else {
				shown.Add (panel.name);
				Walk (child, shown);
			}
		}
	}
}
