using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// On the level button prefab (a Button with a Text child). Levels 1 to 15 unlock through "levelMax",
/// 16 and up through "levelMax1".
/// </summary>
public class LevelButtonScript : MonoBehaviour {

	public void SetLevelNumber(int levelNumber)
	{
		transform.GetChild (0).GetComponent<Text> ().text = levelNumber.ToString ();

		Button button = GetComponent<Button> ();
		button.interactable = levelNumber <= PlayerPrefs.GetInt (levelNumber <= 15 ? "levelMax" : "levelMax1");
		button.onClick.AddListener (() => MenuManager.Instance.LoadLevel (levelNumber));
	}
}
