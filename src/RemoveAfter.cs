/*
 * Hides its object, without destroying it, Life seconds after it starts.
 */
using UnityEngine;
using System.Collections;

public class RemoveAfter : MonoBehaviour
{
	public float Life = 5f;
	
	IEnumerator Start()
	{
		yield return new WaitForSeconds(Life);
		gameObject.SetActive(false);
	}
}
