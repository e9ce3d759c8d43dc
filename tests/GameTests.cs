/*
 * Drives the example scenes through the stub engine with xUnit and checks what the menu, the
 * battle HUD and the gun shop show afterwards. Each test gets a fresh class instance, whose
 * constructor registers the scene builders and resets the time scale and several static settings.
 * Menu and Battle then load a scene and run enough frames for it to start, and Kill marks one live
 * enemy dead and runs a frame so the game reacts. Engine and GameSettings stay static across
 * tests, so each test gets a clean scene by loading a level, which destroys the previous one.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in's state is static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
	/// <summary>
	/// COINS and ENEMY_DAMAGE_MULTIPLIER are not reset here; the tests that check them set them
	/// first.
	/// </summary>
	public GameTests()
	{
		Program.Register();
		Time.timeScale = 1f;
		GameSettings.ENEMY_ACTIVE = 3;
		GameSettings.NO_OF_ENEMIES = 5;
		GameSettings.TIME_LIMIT = 300;
		GameSettings.OWNED_GUNS.Clear();
	}

	static GameObject Find(string name) => GameObject.Find(name);
	static vp_FPPlayerEventHandler Player => Find("Player").GetComponent<vp_FPPlayerEventHandler>();
	/// <summary>
	/// Collects the Dead flags of enemy copies in the scene that are not yet marked dead. The
	/// template sits out of the scene and is not counted.
	/// </summary>
	static vp_Activity[] Alive => GameObject.FindGameObjectsWithTag("Enemy")
		.Select(e => e.GetComponent<vp_AIEventHandler>().Dead).Where(d => !d.Active).ToArray();

	static string Logged(Action action)
	{
		var log = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(log);
		action();
		Console.SetOut(console);
		return log.ToString();
	}

	static MainController Menu()
	{
		Program.Load("main");
		return Find("Menu").GetComponent<MainController>();
	}

	/// <summary>
	/// Load ends by building the scene, and its second frame plus the five of Run(0.1f) give the
	/// new scene 0.12 s. That is short of a full second, so BattleStart still sees 05:00.
	/// </summary>
	static GameUI Battle()
	{
		Program.Load("game2");
		Engine.Run(0.1f);
		return Find("Game").GetComponent<GameUI>();
	}

	static void Kill()
	{
		Alive[0].Active = true;
		Engine.Frame();
	}

	[Fact]
	public void MenuStart()
	{
		// Set away from 1 first, so the later assert shows that loading the menu resets it.
		GameSettings.ENEMY_DAMAGE_MULTIPLIER = 1.2f;
		Assert.Contains("Ad: main menu", Logged(() => Assert.Equal("5", Menu().enemyLabel.text)));
		Assert.Equal(1f, GameSettings.ENEMY_DAMAGE_MULTIPLIER);
	}

	[Fact]
	public void MenuPopups()
	{
		MainController menu = Menu();
		menu.PlaySingle();
		Assert.False(menu.buttonsRoot.activeSelf);
		menu.PlayMulti();
		Assert.Equal(new[] { true, true }, menu.popups.Select(p => p.activeSelf));
		menu.ClosePopup();
		Assert.Equal(new[] { false, false, true }, menu.popups.Append(menu.buttonsRoot).Select(p => p.activeSelf));
		Assert.Contains("Play with friends", Logged(menu.PlayWithFriends));
	}

	[Fact]
	public void EnemyCountRepeatsAndClamps()
	{
		MainController menu = Menu();
		menu.PlaySingle();
		GameObject more = Find("MoreEnemy");
		// At time scale 0, Time.time and deltaTime stay still. The expected counts therefore
		// follow real time: 6 at the press, still 6 after 0.24 s, 7 by 0.26 s and 8 by 0.38 s.
		Time.timeScale = 0f;
		more.SendMessage("OnPress", true);
		foreach (var (seconds, count) in new[] { (0f, "6"), (0.24f, "6"), (0.02f, "7"), (0.12f, "8") })
		{
			Engine.Run(seconds);
			Assert.Equal(count, menu.enemyLabel.text);
		}
		more.SendMessage("OnPress", false);
		// With the count already at a bound, a further press keeps it there: 60 stays 60 and 3
		// stays 3.
		GameSettings.NO_OF_ENEMIES = 60;
		menu.gameObject.SendMessage("AddEnemy", more);
		Assert.Equal("60", menu.enemyLabel.text);
		GameSettings.NO_OF_ENEMIES = 3;
		menu.gameObject.SendMessage("AddEnemy", Find("LessEnemy"));
		Assert.Equal("3", menu.enemyLabel.text);
	}

	[Fact]
	public void Difficulty()
	{
		MainController menu = Menu();
		menu.PlaySingle();
		foreach (var (name, multiplier) in new[] { ("Button_Easy", 0.8f), ("Button_Hard", 1.2f), ("Button_Medium", 1f) })
		{
			menu.gameObject.SendMessage("ChooseDifficulty", Find(name));
			Assert.Equal(multiplier, GameSettings.ENEMY_DAMAGE_MULTIPLIER);
			Assert.Equal(Find(name).transform.localPosition, menu.difficultyHighlighter.transform.localPosition);
		}
		menu.gameObject.SendMessage("ChooseDifficulty", new GameObject("Button_Extreme"));
		Assert.Equal(1f, GameSettings.ENEMY_DAMAGE_MULTIPLIER);
	}

	[Fact]
	public void StartGame()
	{
		MainController menu = Menu();
		menu.PlaySingle();
		menu.StartGame();
		Assert.False(menu.buttonsRoot.activeSelf || menu.popups[0].activeSelf);
		Assert.True(menu.loadLabel.enabled);
		Engine.Frame();
		Assert.Equal("game2", Application.loadedLevelName);
	}

	[Fact]
	public void MoreGamesAndQuit()
	{
		MainController menu = Menu();
		Assert.Contains("Ad: more games", Logged(menu.MoreGames));
		menu.Quit();
		Assert.True(Application.hasQuit);
		Assert.Contains("Ad: more games", Logged(Battle().MoreGame));
	}

	[Fact]
	public void BattleStart()
	{
		GameUI ui = Battle();
		Assert.Equal("Money: $1,000", ui.moneyLabel.text);
		Assert.Equal(3, Player.GetItemCount.Send("AmmoClip"));
		Assert.Equal(1, Player.GetItemCount.Send("1Pistol"));
		Assert.Equal("5AK47", Player.CurrentWeaponName.Get());
		Assert.Equal(0.5f, Find("Medic").transform.position.y);
		GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemy");
		Assert.Equal(new[] { "Enemy01", "Enemy02", "Enemy03" }, enemies.Select(e => e.name));
		Assert.All(enemies, e => Assert.True(Vector3.Distance(e.transform.position, Vector3.zero) >= 25f));
		Assert.Equal("05 05:00", ui.enemyCount.text + " " + ui.timeCount.text);
		Engine.Run(1f);
		Assert.Equal("04:59", ui.timeCount.text);
	}

	[Fact]
	public void NoGround()
	{
		// One frame builds the scene without waking it. Deactivating Ground then hides it from
		// Find and tag searches before anything starts.
		Application.LoadLevel("game2");
		Engine.Frame();
		Find("Ground").SetActive(false);
		Assert.Contains("There's no ground object", Logged(() => Engine.Run(1.5f)));
		Assert.Null(Find("Medic") ?? Find("Enemy01"));
		Assert.Equal("", Find("TimeCount").GetComponent<UILabel>().text);
	}

	[Fact]
	public void Kills()
	{
		GameUI ui = Battle();
		Kill();
		// Each kill is expected to add 100. After one kill the money is 1,100, with 4 left and 3
		// alive. Two more kills give 1,300, with 2 left and both alive, matching ENEMY_ACTIVE 3
		// and NO_OF_ENEMIES 5.
		Assert.Equal("Money: $1,100 04 3", ui.moneyLabel.text + " " + ui.enemyCount.text + " " + Alive.Length);
		foreach (vp_Activity dead in Alive.Take(2))
			dead.Active = true;
		Engine.Frame();
		Assert.Equal("Money: $1,300 02 2", ui.moneyLabel.text + " " + ui.enemyCount.text + " " + Alive.Length);
	}

	[Fact]
	public void BattleEndsOnWinDeathOrTimeout()
	{
		GameUI ui = Battle();
		while (Alive.Length > 0)
			Kill();
		Assert.Equal("You Win!", ui.endGameLabel.text);
		Assert.False(ui.crossHair.enabled || ui.mobileControlUI.activeSelf || Player.AllowGameplayInput.Get());
		Assert.True(ui.endGameLabel.transform.parent.gameObject.activeSelf);
		Assert.True(Player.GetComponent<vp_FPInput>().ForceCursor);
		Engine.Run(1.1f);
		Assert.Equal("05:00", ui.timeCount.text);

		ui = Battle();
		Player.Health.Set(0f);
		Engine.Frame();
		Assert.Equal("Game Over", ui.endGameLabel.text);
		Kill();
		Assert.Equal("Money: $1,000", ui.moneyLabel.text);

		GameSettings.TIME_LIMIT = 2;
		ui = Battle();
		Engine.Run(2.1f);
		Assert.Equal("00:00 Time Out!", ui.timeCount.text + " " + ui.endGameLabel.text);
	}

	[Fact]
	public void WeaponSwitch()
	{
		GameUI ui = Battle();
		Player.AddItem.Try("7Sniper", 1);
		// From 5AK47 (id 2), a drag of +5 skips the unowned 6Shotgun (3) and lands on 7Sniper (4).
		// A drag of -5 goes back to 5AK47, another reaches 1Pistol, and a click is then expected
		// to give 5AK47.
		foreach (var (message, x, sprite) in new[] { ("OnDrag", 5f, "Sniper"), ("OnDrag", -5f, "AK47"), ("OnDrag", -5f, "Pistol"), ("OnClick", 0f, "AK47") })
		{
			ui.gameObject.SendMessage(message, new Vector2(x, 0));
			Engine.Frame();
			Assert.Equal(sprite, ui.weaponSprite.spriteName);
		}
	}

	[Fact]
	public void Hud()
	{
		GameSettings.TIME_LIMIT = 13;
		GameUI ui = Battle();
		// Three active clip icons are expected, matching the three ammo clips BattleStart expects.
		Assert.Equal(3, ui.ammoTable.GetComponentsInChildren<UISprite>().Length);
		Player.Health.Set(0.5f);
		Player.CurrentWeaponAmmoCount.Set(7);
		Engine.Frame();
		// The bar is expected to move toward 0.5 rather than jump: it is part way there after one
		// frame and within 0.01 after 3 s.
		Assert.InRange(ui.healthBar.value, 0.51f, 0.99f);
		Assert.Equal("07", ui.ammoCount.text);
		Player.HUDDamageFlash.Send(0.3f);
		// Flashes add up, 0.3 + 0.3 = 0.6, and a flash of 0 clears the alpha at once.
		Player.HUDDamageFlash.Send(0.3f);
		Assert.Equal(0.6f, ui.damageFlash.color.a, 0.001f);
		Player.HUDDamageFlash.Send(0f);
		Assert.Equal(0f, ui.damageFlash.color.a);
		Player.HUDDamageFlash.Send(0.5f);
		Engine.Run(3f);
		Assert.Equal(0.5f, ui.healthBar.value, 0.01f);
		Assert.InRange(ui.damageFlash.color.a, 0f, 0.01f);
		// With a 13 s limit, about 3.12 s of the scene have passed, and the display is expected to
		// read 00:10 in red.
		Assert.Equal("00:10", ui.timeCount.text);
		Assert.Equal(Color.red, ui.timeCount.color);
		ui.SetMoneyAmount(0);
		Assert.Equal("Money: $0", ui.moneyLabel.text);
		ui.SetMoneyAmount(12500);
		Assert.Equal("Money: $12,500", ui.moneyLabel.text);
	}

	[Fact]
	public void HudText()
	{
		GameUI ui = Battle();
		Player.HUDText.Send("Ammo +1");
		Assert.Equal("Ammo +1", ui.notificationMsg.text);
		// The alpha is checked at cumulative times: 0 at once, 1 by 0.3 s, still 1 at 1.1 s, and 0
		// again by 1.6 s.
		foreach (var (seconds, alpha) in new[] { (0f, 0f), (0.3f, 1f), (0.8f, 1f), (0.5f, 0f) })
		{
			Engine.Run(seconds);
			Assert.Equal(alpha, ui.notificationMsg.color.a);
		}
	}

	[Fact]
	public void PauseAndResume()
	{
		GameUI ui = Battle();
		BoxCollider[] controllers = ui.controllerPanel.GetComponentsInChildren<BoxCollider>();
		foreach (var (message, scale, timer) in new[] { ("PauseGame", 0f, "05:00"), ("OnResume", 1f, "04:59") })
		{
			ui.gameObject.SendMessage(message);
			Engine.Run(1.1f);
			Assert.Equal(scale, Time.timeScale);
			Assert.Equal(timer, ui.timeCount.text);
			Assert.Equal(scale == 0, ui.pausePanel.activeSelf);
			Assert.All(controllers, c => Assert.Equal(scale == 1, c.enabled));
		}
	}

	[Fact]
	public void PlayAgainAndBackToMain()
	{
		foreach (var (button, level) in new[] { ("PlayAgain", "game2"), ("BackToMain", "main") })
		{
			Battle().gameObject.SendMessage("PauseGame");
			Find("Game").SendMessage(button);
			Assert.Equal(1f, Time.timeScale);
			Engine.Frame();
			Assert.Equal(level, Application.loadedLevelName);
		}
	}

	[Fact]
	public void RemoveAfter()
	{
		Battle();
		GameObject medic = Find("Medic");
		// Six seconds at time scale 0 add no game time. The medic is expected to remain after 4.62
		// s of scaled scene time and to be gone by 5.12 s.
		Time.timeScale = 0f;
		Engine.Run(6f);
		Time.timeScale = 1f;
		Engine.Run(4.5f);
		Assert.True(medic.activeSelf);
		Engine.Run(0.5f);
		Assert.False(medic.activeSelf);
	}

	[Fact]
	public void GunShopFromTheMenu()
	{
		GameSettings.COINS = 2400;
		MainController menu = Menu();
		menu.BuyMoreGuns();
		Assert.False(menu.buttonsRoot.activeSelf);
		GameObject shop = Find("Shop");
		var gunShop = shop.GetComponent<GunShop>();
		// The trace starts with 2400 coins. NextGun shows 7Sniper at 2000, and Buy leaves 400 and
		// marks it owned. NextGun then wraps to 6Shotgun at 500, where Buy fails with only 400,
		// and PrevGun returns to the owned 7Sniper.
		foreach (var (button, info, coins, owned) in new[] { ("NextGun", "Sniper - 2000 coins", "2400", false),
			("Buy", "Sniper - 2000 coins", "400", true), ("NextGun", "Shotgun - 500 coins", "400", false),
			("Buy", "Shotgun - 500 coins", "400", false), ("PrevGun", "Sniper - 2000 coins", "400", true) })
		{
			shop.SendMessage(button);
			Assert.Equal(info + " " + coins, gunShop.gunInfo.text + " " + gunShop.coins.text);
			Assert.Equal(owned, gunShop.ownedButton.activeSelf && !gunShop.buyButton.activeSelf);
			// Substring(1) drops the first character of the gun's name so it can match the start
			// of the info text. Only the shown gun may be active in the hierarchy.
			Assert.StartsWith(gunShop.guns.Single(g => g.activeInHierarchy).name.Substring(1), info);
		}
		shop.SendMessage("BackFromPause");
		Assert.True(menu.buttonsRoot.activeSelf);
		Assert.Null(Find("Shop"));
	}

	[Fact]
	public void GunShopFromTheBattleAndTheBoughtGunInTheNext()
	{
		GameSettings.COINS = 0;
		GameUI ui = Battle();
		while (Alive.Length > 0)
			Kill();
		ui.gameObject.SendMessage("OnBuyGuns");
		Assert.False(ui.hudUI.activeSelf || ui.mobileControlUI.activeSelf);
		// With COINS at 0, the coin label is expected to stay 0 after Buy, yet the next battle is
		// expected to start with one 6Shotgun.
		Find("Shop").SendMessage("Buy");
		Assert.Equal("0", Find("Coins").GetComponent<UILabel>().text);
		Find("Shop").SendMessage("BackFromPause");
		Assert.True(ui.hudUI.activeSelf && ui.mobileControlUI.activeSelf);
		Battle();
		Assert.Equal(1, Player.GetItemCount.Send("6Shotgun"));
	}
}
