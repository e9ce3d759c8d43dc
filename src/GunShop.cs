/*
 * Runs a gun shop that shows one gun model at a time from the parallel guns and prices arrays.
 * Buying takes coins from GameSettings and records the gun's object name in OWNED_GUNS;
 * GameController later adds each owned gun to the player. BackFromPause asks whichever object
 * called SetReceiver to close the shop.
 */
using UnityEngine;

public class GunShop : MonoBehaviour
{
	public GameObject buyButton;
	public GameObject ownedButton;
	public UILabel gunInfo;
	public UILabel coins;
	public GameObject[] guns; // named like the weapons, e.g. "5AK47"
	public int[] prices; // in coins
	
	int curIndex = 0;
	
	public GameObject rootCamera;
	
	GameObject eventReceiver = null;
	public void SetReceiver(GameObject g)
	{
		eventReceiver = g;
	}
	
	void OnEnable()
	{
		Show(curIndex);
	}
	
	void OnDisable()
	{
		HideGun();
	}
	
	void NextGun()
	{
		curIndex = (curIndex + 1) % guns.Length;
		Show (curIndex);
	}
	void PrevGun()
	{
		// Adding guns.Length keeps the value from going negative: with 4 guns, index 0 steps back
		// to 3.
		curIndex = (curIndex + guns.Length - 1) % guns.Length;
		Show(curIndex);
	}
	
	void Buy()
	{
		// If there are too few coins, nothing happens; after a purchase, Show swaps the buy button
		// for the owned one.
		if(GameSettings.COINS < prices[curIndex])
			return;
		GameSettings.COINS -= prices[curIndex];
		GameSettings.OWNED_GUNS.Add(guns[curIndex].name);
		Show(curIndex);
	}
	
	void Show (int index)
	{
		HideGun();
		rootCamera.SetActive(true);
		guns[index].SetActive(true);
		gunInfo.text = guns[index].name.Substring(1) + " - " + prices[index] + " coins";
		coins.text = GameSettings.COINS.ToString();
		bool owned = GameSettings.OWNED_GUNS.Contains(guns[index].name);
		buyButton.SetActive(!owned);
		ownedButton.SetActive(owned);
	}
	
	void HideGun()
	{
		foreach(GameObject g in guns)
			g.SetActive(false);
		rootCamera.SetActive(false);
	}
	
	void BackFromPause()
	{
		// With no receiver set, the shop cannot be closed from here.
		if(eventReceiver != null)
			eventReceiver.SendMessage("OnCloseShop");
	}
}
