/*
 * Sends message to target once on press, again after 0.25 s, and then every 0.1 s while the button
 * is held. It uses real time, so repeats continue even when the time scale is zero.
 */
using UnityEngine;

public class RepeatButton : MonoBehaviour 
{
	const float delay = 0.25f;
	const float interval = 0.1f;
	
	public GameObject target;
	public string message;
	
	bool mIsPressed = false;
	float mNextClick = 0f;
	
	void OnPress (bool isPressed)
	{
		mIsPressed = isPressed;
		mNextClick = Time.realtimeSinceStartup + delay;
		if (isPressed) PerformAction();
	}
	
	void Update()
	{
		if(mIsPressed && Time.realtimeSinceStartup >= mNextClick)
		{
			mNextClick = Time.realtimeSinceStartup + interval;
			PerformAction();
		}
	}
	
	void PerformAction()
	{
		if (target != null && !string.IsNullOrEmpty(message)) 
		{
			target.SendMessage( message, gameObject, 
				SendMessageOptions.DontRequireReceiver );
		}
	}
}
