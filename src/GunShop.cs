using UnityEngine;

public class GunShop : MonoBehaviour
{
	public GameObject buyButton;
	public GameObject ownedButton;
	public UILabel gunInfo;
	public UILabel coins;
	
	int curIndex = 0;
	
	public GameObject rootCamera;
	
	GameObject eventReceiver = null;
	public void SetReceiver(GameObject g)
	{
		eventReceiver = g;
	}
	
	/// <summary>
	/// Shows the gun at curIndex each time the shop is enabled.
	/// </summary>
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
		Show (curIndex);
	}
	void PrevGun()
	{
		Show(curIndex);
	}
	
	void Buy()
	{

	}
	
	void Show (int index)
	{

	}
	
	void HideGun()
	{
		
	}
	
	void BackFromPause()
	{
		// Closing only works through the receiver given to SetReceiver. Without one nothing
		// happens.
		if(eventReceiver != null)
			eventReceiver.SendMessage("OnCloseShop");
	}
}
