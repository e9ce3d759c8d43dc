/*
 * Drives the in-game HUD. Each frame, Update reads the player's health, clip count, ammo and
 * weapon name, and writes to a widget only when its value has changed. GameController pushes the
 * time, enemy count, money and end status through the public setters. The pause, shop and
 * notification handlers swap panels, freeze time and fade messages in and out.
 */
using UnityEngine;
using System.Collections;

public class GameUI : MonoBehaviour
{
	const float FADE_DURATION = 0.2f;
	public UILabel enemyCount;
	public UILabel timeCount;
	public UILabel ammoCount;
	public UISprite weaponSprite;
	public UIGrid ammoTable;
	public UISlider healthBar;
	public UILabel moneyLabel;
	public UILabel notificationMsg;
	public UITexture damageFlash;
	public UISprite crossHair;
	public UILabel endGameLabel;
	public GameObject hudUI; // hudUI is the root HUD panel
	public GameObject pausePanel;
	public GameObject mobileControlUI;
	public GameObject controllerPanel; // panel that holds all the invisible buttons
	BoxCollider[] controllers;
	
	public GameObject gunShopPrefab;
	
	GameController game;
	GunShop gunShop;
	
	UISprite[] ammoIcons;
	int cachedClipCount = -1;
	
	Color MSG_COLOR = new Color(0.85882354f, 0.85882354f, 0.74117649f, 1f);
	Color FLASH_INVISIBLE = new Color(1f, 0f, 0f, 0f);
	
	void Awake()
	{
		game = GetComponent<GameController>();
		// These are the colliders of the invisible buttons, gathered once so that pausing can
		// switch them all off and back on.
		controllers = controllerPanel.GetComponentsInChildren<BoxCollider>();
	}
	
	void OnEnable()
	{
		// Awake has already set game by now; registering lets the player's event handler call the
		// OnMessage_ methods below.
		if(game != null && game.player != null)
			game.player.Register(this);
		
		ammoIcons = ammoTable.GetComponentsInChildren<UISprite>();
	}
	
	public void Init()
	{
		// Enable mobile control
		mobileControlUI.SetActive(true);
		
		// Disable endGameLabel
		endGameLabel.transform.parent.gameObject.SetActive(false);
		
		// Enable crossHair
		crossHair.enabled = true;
	}
	
	void Update()
	{
		// Update the healthbar
		float value = game.player.Health.Get();
		if(healthBar.value != value)
		{
			// Doing a little interpolation to make it looks smooth
			value = Mathf.Lerp(healthBar.value, value, Time.deltaTime * 3f);
			healthBar.value = value;
		}
		
		// update ammo (how many clips does the player have)
		int currentClip = game.player.GetItemCount.Send("AmmoClip");
		// cachedClipCount starts at -1, so the first frame always refreshes. With 3 clips and 5
		// icons, icons 0–2 stay active and Reposition lays them out again.
		if(cachedClipCount != currentClip) // update only if needed
		{
			for(int i=0; i<ammoIcons.Length; i++)
				ammoIcons[i].gameObject.SetActive(i < currentClip);
			ammoTable.Reposition();
			cachedClipCount = currentClip;
		}
		
		// Update the ammo number
		int currentAmmo = game.player.CurrentWeaponAmmoCount.Get();
		if(ammoCount.text != currentAmmo.ToString("00"))
			ammoCount.text = currentAmmo.ToString("00");
		
		// Update the gun sprite
		string gunName = game.player.CurrentWeaponName.Get();
		if(!string.IsNullOrEmpty(gunName))
		{
			// Cut the number prefix
			string spriteName = gunName.Substring(1);
			if(weaponSprite.spriteName != spriteName)
			{
				weaponSprite.spriteName = spriteName;
				weaponSprite.MakePixelPerfect();
			}
		}
		
		// Update the flash
		if(damageFlash.color.a > 0.001f)
		{
			damageFlash.color = Color.Lerp(damageFlash.color, FLASH_INVISIBLE, 
				Time.deltaTime * 2f);
		}
	}
	
	public void GameEnd( int status)
	{
		crossHair.enabled = false;
		mobileControlUI.SetActive(false);
		endGameLabel.cachedTransform.parent.gameObject.SetActive(true);
		// Status 1 is a win, 2 means the player died and 3 means time ran out; any other value
		// clears the label.
		switch(status)
		{
			case 1: endGameLabel.text = "You Win!"; break;
			case 2: endGameLabel.text = "Game Over"; break;
			case 3: endGameLabel.text = "Time Out!"; break;
			default: endGameLabel.text = string.Empty; break;
		}
	}
	
	public void SetTime(int second)
	{
		int minute = second / 60;
		int sec = second % 60;
		// For example, 75 seconds shows "01:15"; the text turns red at 10 seconds or less.
		timeCount.text = minute.ToString("00") + ":" + sec.ToString("00");
		timeCount.color = (second <= 10) ? Color.red : Color.white;
	}
	
	public void SetEnemyCount(int count)
	{
		enemyCount.text = count.ToString("00");
	}
	
	public void SetMoneyAmount(int amount)
	{
		// The "#,#" format gives an empty string for zero, so zero is written out as "0".
		moneyLabel.text = "Money: $" + (amount == 0 ? "0" : amount.ToString("#,#"));
	}
	
	void PauseGame()
	{
		// A time scale of zero stalls the countdown's WaitForSeconds and the deltaTime fades until
		// OnResume sets it back to 1.
		Time.timeScale = 0f;
		this.pausePanel.SetActive(true);
		// Disable control buttons
		for(int i=0; i<controllers.Length; i++)
			controllers[i].enabled = false;
	}
	
	void OnResume()
	{
		Time.timeScale = 1f;
		this.pausePanel.SetActive(false);
		// Enable control buttons
		for(int i=0; i<controllers.Length; i++)
			controllers[i].enabled = true;
	}
	
	void OnBuyGuns()
	{
		GameObject g = Instantiate(gunShopPrefab) as GameObject;
		gunShop = g.GetComponentInChildren<GunShop>();
		// The shop calls OnCloseShop back on this object, which destroys the shop's root and
		// restores the HUD.
		gunShop.SetReceiver(this.gameObject);
		
		hudUI.SetActive(false);
		mobileControlUI.SetActive(false);
	}
	
	void OnCloseShop()
	{
		Destroy(gunShop.transform.root.gameObject);
		gunShop = null;
		
		hudUI.SetActive(true);
		mobileControlUI.SetActive(true);
	}
	
	protected virtual void OnMessage_HUDText( string message ) {
		this.notificationMsg.text = message;
		// A coroutine started by name can be stopped by name, so each new message restarts the
		// fade instead of overlapping the last one.
		StopCoroutine("DisplayMessage");
		StartCoroutine("DisplayMessage");
	}
	
	IEnumerator DisplayMessage()
	{
		Color transparent = notificationMsg.color;
		transparent.a = 0f;
		notificationMsg.color = transparent;
		TweenColor.Begin(notificationMsg.gameObject, FADE_DURATION, MSG_COLOR);
		yield return new WaitForSeconds(FADE_DURATION);
		yield return new WaitForSeconds(1f);
		TweenColor.Begin(notificationMsg.gameObject, FADE_DURATION, transparent);
	}
	
	protected virtual void OnMessage_HUDDamageFlash( float intensity ) {
		Color col = damageFlash.color;
		// Each hit adds its intensity to the alpha, so quick hits stack; Update then fades the
		// flash out.
		if(intensity == 0) col.a = 0; // stop flashing
		else col.a += intensity;
		damageFlash.color = col;
	}
	
	public void MoreGame()
	{
		AdManager.Instance.MoreGame();
	}
}
