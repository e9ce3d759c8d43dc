/*
 * Runs the main menu. It opens the single-player or multiplayer popup (index 0 or 1), opens the
 * gun shop, and sets the enemy count and difficulty in GameSettings before it loads the game
 * scene. Start applies Medium, so each visit to the menu resets the damage multiplier to 1.
 */
using UnityEngine;

public class MainController : MonoBehaviour 
{
	public GameObject buttonsRoot;
	public GameObject[] popups;
	public UILabel enemyLabel;
	public UISprite difficultyHighlighter;
	public UILabel loadLabel;
	
	public GameObject gunShopPrefab;
	GunShop gunShop;
	
	// Use this for initialization
	void Start () 
	{
		SetDifficulty("Medium");
		enemyLabel.text = GameSettings.NO_OF_ENEMIES.ToString();
		
		AdManager.Instance.OnMainMenu();
	}
	
	public void PlaySingle()
	{
		buttonsRoot.SetActive(false);
		popups[0].SetActive(true);
	}
	
	public void PlayMulti()
	{
		buttonsRoot.SetActive(false);
		popups[1].SetActive(true);
	}
	
	public void PlayWithFriends()
	{
		Debug.Log("Play with friends");
	}
	
	public void ClosePopup()
	{
		foreach(var g in popups)
			g.SetActive(false);
		buttonsRoot.SetActive(true);
	}
	
	public void BuyMoreGuns()
	{
		GameObject g = Instantiate(gunShopPrefab) as GameObject;
		gunShop = g.GetComponentInChildren<GunShop>();
		// The shop sends OnCloseShop back here; that destroys its whole root and shows the menu
		// buttons again.
		gunShop.SetReceiver(this.gameObject);
		
		buttonsRoot.SetActive(false);
	}
	
	void OnCloseShop()
	{
		Destroy(gunShop.transform.root.gameObject);
		gunShop = null;
		
		buttonsRoot.SetActive(true);
	}
	
	public void MoreGames()
	{
		Debug.Log("Showing more games...");
		AdManager.Instance.MoreGame();
	}
	
	void AddEnemy(GameObject g)
	{
		// A button whose name contains "More" raises the count, and any other button lowers it.
		// The clamp keeps the count between ENEMY_ACTIVE and 60, so pressing More at 60 leaves it
		// at 60.
		if(g.name.Contains("More"))
			GameSettings.NO_OF_ENEMIES++;
		else
			GameSettings.NO_OF_ENEMIES--;
		
		// clamp
		GameSettings.NO_OF_ENEMIES = Mathf.Clamp(GameSettings.NO_OF_ENEMIES, 
			GameSettings.ENEMY_ACTIVE, 60);
		
		enemyLabel.text = GameSettings.NO_OF_ENEMIES.ToString();
	}
	
	void ChooseDifficulty(GameObject g)
	{
		difficultyHighlighter.cachedTransform.localPosition = g.transform.localPosition;
		// This takes the text after the first underscore, so a button named "Btn_Hard" gives
		// "Hard".
		string diff = g.name.Split('_')[1];
		SetDifficulty(diff);
	}
	
	void SetDifficulty(string difficulty)
	{
		// A string that matches none of the three choices leaves the multiplier unchanged.
		if(difficulty.Contains("Easy"))
		{
			GameSettings.ENEMY_DAMAGE_MULTIPLIER = 0.8f;
		}
		else if(difficulty.Contains("Medium"))
		{
			GameSettings.ENEMY_DAMAGE_MULTIPLIER = 1f;
		}
		else if(difficulty.Contains("Hard"))
		{
			GameSettings.ENEMY_DAMAGE_MULTIPLIER = 1.2f;
		}
	}
	
	public void StartGame()
	{
		buttonsRoot.SetActive(false);
		foreach(var p in popups)
			p.SetActive(false);
		loadLabel.enabled = true;
		Application.LoadLevel("game2");
	}
	
	public void Quit()
	{
		AdManager.Instance.Quit();
	}
}
