// The start: builds the "main" and "game2" scenes in place of the engine's and walks through a game.
using System;
using System.Linq;
using UnityEngine;

public static class Program
{
	/// <summary>
	/// Maps level names to builders. Engine.Frame looks the name up once a load is pending, so this
	/// must run before any Load.
	/// </summary>
	public static void Register()
	{
		Engine.Register("main", BuildMain);
		Engine.Register("game2", BuildBattle);
	}

	/// <summary>
	/// LoadLevel only records the name. Run(0.04f) is two 0.02 s frames. The first ends by
	/// destroying every root and building the new scene. The second wakes the new objects and runs
	/// their Start and first Update.
	/// </summary>
	public static void Load(string level)
	{
		Application.LoadLevel(level);
		Engine.Run(0.04f);
	}

	/// <summary>
	/// A new object starts as a scene root, and setting a parent moves it under that parent.
	/// Children of a template taken out by Engine.Prefab therefore stay out of the scene too.
	/// Components wake only on a later frame's refresh, not here.
	/// </summary>
	static GameObject Make(string name, GameObject parent = null, bool active = true)
	{
		var g = new GameObject(name);
		if (parent != null)
			g.transform.parent = parent.transform;
		if (!active)
			g.SetActive(false);
		return g;
	}

	static T Add<T>(string name, GameObject parent) where T : Component => Make(name, parent).AddComponent<T>();

	/// <summary>
	/// Both popups start inactive, so everything under SinglePopup stays asleep until a popup is
	/// shown.
	/// </summary>
	public static void BuildMain()
	{
		var menu = Make("Menu").AddComponent<MainController>();
		menu.buttonsRoot = Make("Buttons", menu.gameObject);
		GameObject popup = Make("SinglePopup", menu.gameObject, false);
		menu.popups = new[] { popup, Make("MultiPopup", menu.gameObject, false) };
		foreach (string name in new[] { "MoreEnemy", "LessEnemy" })
		{
			// Both buttons send AddEnemy to the menu and differ only by object name; the tests
			// send that message with the button object as its argument.
			var button = Add<RepeatButton>(name, popup);
			button.target = menu.gameObject;
			button.message = "AddEnemy";
		}
		menu.enemyLabel = Add<UILabel>("EnemyLabel", popup);
		string[] levels = { "Easy", "Medium", "Hard" };
		// These buttons carry no components, only a name and an x 100 apart: Easy 0, Medium 100,
		// Hard 200. The Difficulty test expects the highlighter to take the chosen button's local
		// position.
		for (int i = 0; i < levels.Length; i++)
			Make("Button_" + levels[i], popup).transform.localPosition = new Vector3(100 * i, 0, 0);
		menu.difficultyHighlighter = Add<UISprite>("Highlighter", popup);
		menu.loadLabel = Add<UILabel>("LoadLabel", menu.gameObject);
		menu.loadLabel.text = "Loading...";
		menu.loadLabel.enabled = false;
		menu.gunShopPrefab = BuildShop();
	}

	public static void BuildBattle()
	{
		// The NoGround test deactivates this object, which hides it from Find and tag searches,
		// and then expects a no-ground message.
		var ground = Make("Ground");
		ground.tag = "Ground";
		ground.AddComponent<MeshFilter>().mesh = new Mesh { triangles = new[] { 0, 1, 2, 0, 2, 3 },
			vertices = new[] { new Vector3(-50, 0, -50), new Vector3(50, 0, -50), new Vector3(50, 0, 50), new Vector3(-50, 0, 50) } };
		var box = ground.AddComponent<BoxCollider>();
		// A centre of y -0.5 and a depth of 1 put the box's top face at y 0. That face lies under
		// the mesh square, which runs from -50 to 50 on x and z, so a downward ray stops at the
		// surface.
		box.center = new Vector3(0, -0.5f, 0);
		box.size = new Vector3(100, 1, 100);

		var player = Make("Player").AddComponent<vp_FPPlayerEventHandler>();
		// The stub handler gives each weapon the id place + 1 (1Pistol is 1, up to 7Sniper at 4).
		// It selects a weapon only while that item's count is not 0.
		player.Weapons = new[] { "1Pistol", "5AK47", "6Shotgun", "7Sniper" };
		player.AddItem.Try("AmmoClip", 5);
		player.gameObject.AddComponent<vp_SimpleInventory>();
		player.gameObject.AddComponent<vp_FPInput>();

		var game = Make("Game").AddComponent<GameController>();
		game.player = player;
		game.defaultMoney = 1000;
		game.defaultWeapons = new[] { "5AK47", "1Pistol" };
		game.itemSpawner = new[] { ItemSpawner("Medic"), ItemSpawner("AmmoBox") };
		// The template stays out of the scene, so tag searches count only its copies, which
		// Instantiate gives the same tag.
		GameObject enemy = Engine.Prefab(Make("Enemy"));
		enemy.tag = "Enemy";
		enemy.AddComponent<vp_AIEventHandler>();
		game.aiPrefabs = new[] { enemy };

		var ui = game.gameObject.AddComponent<GameUI>();
		GameObject hud = ui.hudUI = Make("HUD", game.gameObject);
		ui.enemyCount = Add<UILabel>("EnemyCount", hud);
		ui.timeCount = Add<UILabel>("TimeCount", hud);
		ui.ammoCount = Add<UILabel>("AmmoCount", hud);
		ui.weaponSprite = Add<UISprite>("WeaponSprite", hud);
		ui.ammoTable = Add<UIGrid>("AmmoTable", hud);
		// In the stub, GetComponentsInChildren skips inactive objects, so the Hud test's count of
		// 3 covers only the icons still active.
		for (int i = 0; i < 5; i++)
			Add<UISprite>("ClipIcon", ui.ammoTable.gameObject);
		ui.healthBar = Add<UISlider>("HealthBar", hud);
		ui.moneyLabel = Add<UILabel>("MoneyLabel", hud);
		ui.notificationMsg = Add<UILabel>("Notification", hud);
		ui.damageFlash = Add<UITexture>("DamageFlash", hud);
		ui.damageFlash.color = new Color(1, 0, 0, 0);
		ui.crossHair = Add<UISprite>("CrossHair", hud);
		ui.endGameLabel = Add<UILabel>("EndLabel", Make("EndPanel", game.gameObject));
		ui.pausePanel = Make("PausePanel", game.gameObject, false);
		ui.mobileControlUI = Make("MobileControls", game.gameObject);
		ui.controllerPanel = Make("Controllers", game.gameObject);
		ui.controllerPanel.transform.localPosition = new Vector3(0, 100, 0); // above the spawners' rays
		Make("FireButton", ui.controllerPanel).AddComponent<BoxCollider>();
		Make("JumpButton", ui.controllerPanel).AddComponent<BoxCollider>();
		ui.gunShopPrefab = BuildShop();
	}

	/// <summary>
	/// Taken out of the scene, the template never wakes and is never found; each copy made from it
	/// carries its own RemoveAfter.
	/// </summary>
	static Spawner ItemSpawner(string item)
	{
		GameObject prefab = Engine.Prefab(Make(item));
		prefab.AddComponent<RemoveAfter>();
		return new Spawner { prefab = prefab };
	}

	static GameObject BuildShop()
	{
		// The whole shop tree under ShopUI stays out of the scene until copied. Instantiate points
		// the copy's fields at the copy's own objects.
		GameObject root = Engine.Prefab(Make("ShopUI"));
		var shop = Add<GunShop>("Shop", root);
		shop.rootCamera = Make("ShopCamera", shop.gameObject, false);
		shop.buyButton = Make("BuyButton", shop.gameObject);
		shop.ownedButton = Make("OwnedButton", shop.gameObject);
		shop.gunInfo = Add<UILabel>("GunInfo", shop.gameObject);
		shop.coins = Add<UILabel>("Coins", shop.gameObject);
		// Under the inactive camera, no gun is active in the hierarchy until the camera is
		// switched on. Prices go by index: 500 for 6Shotgun and 2000 for 7Sniper.
		shop.guns = new[] { Make("6Shotgun", shop.rootCamera), Make("7Sniper", shop.rootCamera) };
		shop.prices = new[] { 500, 2000 };
		return root;
	}

	static void Print(string step, params object[] shown) => Console.WriteLine(step + ": " + string.Join(" | ", shown));

	/// <summary>
	/// Needs an open shop, since Find gives null otherwise. The print is skipped when the button
	/// has closed the shop, as BackFromPause does in the tests.
	/// </summary>
	static void Shop(string button)
	{
		GameObject shop = GameObject.Find("Shop");
		var gunShop = shop.GetComponent<GunShop>();
		shop.SendMessage(button);
		if (GameObject.Find("Shop") != null)
			Print("Shop " + button + ": gun, coins, owned", gunShop.gunInfo.text, gunShop.coins.text, gunShop.ownedButton.activeSelf);
	}

	public static void Main()
	{
		Register();
		Load("main");
		GameObject menu = GameObject.Find("Menu");
		var main = menu.GetComponent<MainController>();
		Print("Main menu, enemies", main.enemyLabel.text);
		menu.SendMessage("BuyMoreGuns");
		foreach (string button in new[] { "Buy", "PrevGun", "NextGun", "BackFromPause" })
			Shop(button);
		Print("Shop closed: menu buttons", main.buttonsRoot.activeSelf);
		menu.SendMessage("PlaySingle");
		GameObject more = GameObject.Find("MoreEnemy");
		more.SendMessage("OnPress", true);
		Engine.Run(0.6f);
		more.SendMessage("OnPress", false);
		menu.SendMessage("ChooseDifficulty", GameObject.Find("Button_Hard"));
		Print("MoreEnemy held, Hard: enemies, damage", main.enemyLabel.text, GameSettings.ENEMY_DAMAGE_MULTIPLIER);
		menu.SendMessage("StartGame");
		Print("Start game", main.loadLabel.text);
		Engine.Run(0.5f);

		GameObject game = GameObject.Find("Game");
		var ui = game.GetComponent<GameUI>();
		var player = GameObject.Find("Player").GetComponent<vp_FPPlayerEventHandler>();
		Print("Battle: money, enemies, timer, weapon, clips", ui.moneyLabel.text, ui.enemyCount.text, ui.timeCount.text,
			ui.weaponSprite.spriteName, player.GetItemCount.Send("AmmoClip"));
		player.HUDText.Send("Picked up a medic kit");
		player.HUDDamageFlash.Send(0.6f);
		player.Health.Set(0.4f);
		Engine.Run(0.5f);
		Print("Pick-up, hit: message, health, flash", ui.notificationMsg.text, ui.healthBar.value, ui.damageFlash.color.a);
		game.SendMessage("OnDrag", new Vector2(30, 0));
		Engine.Frame();
		Print("Drag right: weapon", ui.weaponSprite.spriteName);
		game.SendMessage("OnClick");
		Engine.Frame();
		Print("Click: weapon", ui.weaponSprite.spriteName);
		game.SendMessage("OnBuyGuns");
		Print("Shop opened: HUD", ui.hudUI.activeSelf);
		Shop("BackFromPause");
		Print("Shop closed: HUD, controls", ui.hudUI.activeSelf, ui.mobileControlUI.activeSelf);
		game.SendMessage("PauseGame");
		// At time scale 0 these 100 frames add no game time; the PauseAndResume test expects the
		// timer to stand still while paused.
		Engine.Run(2f);
		Print("Paused 2 s: time scale, timer", Time.timeScale, ui.timeCount.text);
		game.SendMessage("OnResume");
		Engine.Run(2f);
		Print("Resumed 2 s: timer", ui.timeCount.text);
		while (ui.endGameLabel.text != "You Win!")
		{
			// Marks the first enemy copy that is not yet dead, one per frame, until the end label
			// reads You Win!.
			GameObject.FindGameObjectsWithTag("Enemy").Select(e => e.GetComponent<vp_AIEventHandler>())
				.First(ai => !ai.Dead.Active).Dead.Active = true;
			Engine.Frame();
		}
		Print("All killed", ui.moneyLabel.text, ui.enemyCount.text, ui.endGameLabel.text);
		game.SendMessage("BackToMain");
		Engine.Run(0.04f);
		menu = GameObject.Find("Menu");
		Print("Main menu: enemies", menu.GetComponent<MainController>().enemyLabel.text);
		menu.SendMessage("BuyMoreGuns");
		Shop("Buy");
		Shop("BackFromPause");
		menu.SendMessage("StartGame");
		Engine.Run(0.5f);
		game = GameObject.Find("Game");
		game.SendMessage("OnDrag", new Vector2(30, 0));
		Engine.Frame();
		Print("Battle 2, drag right: weapon", game.GetComponent<GameUI>().weaponSprite.spriteName);
	}
}
