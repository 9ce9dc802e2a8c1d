// Stand-in for the ad plug-in: it shows no ad. It only keeps which banners are up and how many
// full-screen ads (in play and on exit) were asked for.
using UnityEngine;
using System.Collections.Generic;

public class ADManager : MonoBehaviour {
	public static ADManager Instance;
	public HashSet<string> banners = new HashSet<string> ();
	public int adsAsked;

	void Awake()
	{
		Instance = this;
	}

	public void ShowBannerTopLeft() { banners.Add ("TopLeft"); }
	public void HideBannerTopLeft() { banners.Remove ("TopLeft"); }
	public void ShowBannerTopRight() { banners.Add ("TopRight"); }
	public void HideBannerTopRight() { banners.Remove ("TopRight"); }
	public void ShowBannerSmart() { banners.Add ("Smart"); }
	public void HideBannerSmart() { banners.Remove ("Smart"); }
	public void GamePlay() { adsAsked++; }
	public void Exit() { adsAsked++; }
}
