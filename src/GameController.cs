using UnityEngine;
using System.Collections;
using System.Collections.Generic;
 
/// <summary>
/// Runs one battle: resets the player's inventory, spawns items and enemies on "Ground"-tagged
/// meshes, pays for kills and ends on win, death or timeout.
/// </summary>
public class GameController : MonoBehaviour 
{
	private const string DEFAULT_WEAPON = "5AK47";
	private const int DEFAULT_CLIP_COUNT = 3;
	private const int MONEY_PER_KILL = 100; // every kill will increase 100$
	
	public vp_FPPlayerEventHandler player;
	public int defaultMoney;
	public string[] defaultWeapons;
	public Spawner[] itemSpawner; // Spawner for Weapon, Medic, Speed
	public GameObject[] aiPrefabs; // prefabs of enemy
	
	GameUI ui;
	vp_SimpleInventory inventory;
	vp_FPInput fpInput;
	List<vp_AIEventHandler> enemies = new List<vp_AIEventHandler>();
	MeshFilter[] groundsMesh; // Ground for Spawning
	bool gameEnd  = true; // flag to indicate that game has ended
	int enemyCount; // number of enemy left in the battle
	int spawnCount; // number of enemy spawned
	int money = 0;
	
	void Start()
	{
		ui = GetComponent<GameUI>();
		inventory = player.GetComponent<vp_SimpleInventory>();
		fpInput = player.GetComponent<vp_FPInput>();
		StartCoroutine(InitGame());
	}
	
	IEnumerator InitGame()
	{
		ui.Init();
		fpInput.ForceCursor = false; // hide mouse cursor to avoid aiming issue and enable first person movement
		
		money = defaultMoney;
		ui.SetMoneyAmount(money);
		
		// remove all the ammo clip and add the default
		int currentAmmoClip = player.GetItemCount.Send("AmmoClip");
		player.RemoveItem.Try("AmmoClip", currentAmmoClip);
		player.AddItem.Try("AmmoClip", DEFAULT_CLIP_COUNT);
		
		// add the default weapons
		for(int i=0; i<defaultWeapons.Length; i++)
		{
			bool success = player.AddItem.Try( defaultWeapons[i], 1);
			if(success && i == 0) // set the first gun (in the list) as a default gun
				player.SetWeaponByName.Try( defaultWeapons[i] );
		}
		
		// add the bought guns
		foreach(string gun in GameSettings.OWNED_GUNS)
			player.AddItem.Try(gun, 1);
		
		// Starts the weapon that is now current, so the player holds the first default gun after
		// the inventory reset.
		player.SetWeapon.TryStart( player.CurrentWeaponID.Get() );
		
		GameObject[] grounds = GameObject.FindGameObjectsWithTag("Ground");
		// Without ground meshes nothing can spawn, so gameEnd stays true and neither Update nor
		// the countdown ever runs.
		if(grounds == null || grounds.Length == 0)
		{
			Debug.LogWarning("There's no ground object");
			yield break;
		}
		
		groundsMesh = new MeshFilter[grounds.Length];
		for(int i=0; i<grounds.Length; i++)
			groundsMesh[i] = grounds[i].GetComponentInChildren<MeshFilter>();
		
		Debug.Log(groundsMesh.Length + " grounds found");
		
		// spawn the item for player to use
		foreach(Spawner spawn in itemSpawner)
		{
			spawn.SpawnObjectRandom(groundsMesh);
		}
		
		enemyCount = GameSettings.NO_OF_ENEMIES;
		ui.SetEnemyCount(enemyCount);
		
		// generate the initial enemies
		int count = Mathf.Min(GameSettings.ENEMY_ACTIVE, GameSettings.NO_OF_ENEMIES);
		for(int i=0; i<count; i++)
		{
			SpawnEnemy();
			// One enemy per frame. Update ignores kills until gameEnd turns false after the last
			// one.
			yield return null;
		}
		
		gameEnd = false;
		StartCoroutine(CountDown(GameSettings.TIME_LIMIT));
	}
	
	private void SpawnEnemy()
	{
		Spawner spawn = new Spawner();
		spawn.prefab = aiPrefabs[Random.Range(0, aiPrefabs.Length)];
		spawn.SpawnObjectRandom(groundsMesh);
		
		GameObject obj = spawn.GetSpawns()[0];
		// Numbered from the running spawn count, e.g. the third spawn becomes "Enemy03".
		obj.name = "Enemy" + (spawnCount + 1).ToString("00");
		enemies.Add(obj.GetComponent<vp_AIEventHandler>());
		if(enemies[enemies.Count-1] == null)
			Debug.LogWarning("No event handler attached on the AI");
		
		spawnCount++;
	}
	
	// the function that is called when user swipe (drag) on screen
	void OnDrag(Vector2 delta)
	{
		// swipe to right
		if(delta.x > 0)
			player.SetNextWeapon.Try();
		// swipe to left
		else if(delta.x < 0)
			player.SetPrevWeapon.Try();
	}
	
	// function that is called on click
	void OnClick()
	{
		player.SetNextWeapon.Try(); // change weapon for player
	}
	
	void Update()
	{
		if(gameEnd)
			return;
		
		for(int i=0; i<enemies.Count; i++)
		{
			if(enemies[i].Dead.Active)
			{
				money += MONEY_PER_KILL;
				GameSettings.COINS += MONEY_PER_KILL;
				ui.SetMoneyAmount(money);
				enemies.RemoveAt(i);
				ui.SetEnemyCount(enemyCount -= 1);
				
				// spawn a new enemy only if total spawn is less than how many enemy to be spawned
				if(spawnCount < GameSettings.NO_OF_ENEMIES)
					SpawnEnemy();
				
				// RemoveAt shifted the next enemy into index i, so that slot is checked again.
				i--;
			}
		}
		
		// user WIN !!!
		if(enemies.Count == 0)
			EndTheGame(1);
			
		// Checked after the win test, so if both happen in one frame the later call shows "Game
		// Over".
		if(player.Dead.Active)
		{
			// Game OVER
			EndTheGame(2);
		}
	}
	
	IEnumerator CountDown(int seconds)
	{
		ui.SetTime(seconds);
		while(seconds > 0)
		{
			yield return new WaitForSeconds(1);
			// Stops here if the game already ended another way, so the result is not overwritten
			// with a timeout.
			if(gameEnd) yield break;
			seconds--;
			ui.SetTime(seconds);
		}
		
		// TIME OUT !!!
		EndTheGame(3);
	}
	
	/// <summary>
	/// Status 1 is a win, 2 the player's death and 3 a timeout, matching the cases in
	/// GameUI.GameEnd.
	/// </summary>
	void EndTheGame(int status)
	{
		gameEnd = true;
		ui.GameEnd(status);
		fpInput.ForceCursor = true; // show the mouse cursor
		player.AllowGameplayInput.Set(false);
	}
	
	public void PlayAgain()
	{
		// Pausing sets timeScale to 0 and it stays global across level loads.
		Time.timeScale = 1f;
		Application.LoadLevel("game2");
	}
	
	public void BackToMain()
	{
		Time.timeScale = 1f;
		Application.LoadLevel("main");
	}
}
