// Stand-in for the ad service's AdManager: logs what it would show; Quit quits the application.
using UnityEngine;

public class AdManager
{
	public static readonly AdManager Instance = new();

	public void OnMainMenu() => Debug.Log("Ad: main menu");
	public void MoreGame() => Debug.Log("Ad: more games");
	public void Quit() => Application.Quit();
}
