// Stand-in for NGUI's widgets; nothing is drawn.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public Color color = Color.white;
	public Transform cachedTransform => transform;
}

public class UILabel : UIWidget { public string text = ""; }

public class UISprite : UIWidget
{
	public string spriteName;
	/// <summary>
	/// Does nothing here, while NGUI resizes the widget to its sprite's pixel size.
	/// </summary>
	public void MakePixelPerfect() { }
}

public class UITexture : UIWidget { }

public class UISlider : MonoBehaviour { public float value = 1f; }

public class UIGrid : MonoBehaviour
{
	// Lays the active children out in a row.
	public void Reposition()
	{
		int i = 0;
		foreach (Transform child in transform)
			if (child.gameObject.activeSelf)
				child.localPosition = new Vector3(100 * i++, 0, 0);
	}
}

public class TweenColor : MonoBehaviour
{
	Color from, to;
	float duration, elapsed;

	public static void Begin(GameObject go, float duration, Color color)
	{
		TweenColor tween = go.GetComponent<TweenColor>() ?? go.AddComponent<TweenColor>();
		tween.from = go.GetComponent<UIWidget>().color;
		tween.to = color;
		tween.duration = duration;
		tween.elapsed = 0f;
		tween.enabled = true;
	}

	void Update()
	{
		elapsed += Time.deltaTime;
		GetComponent<UIWidget>().color = Color.Lerp(from, to, elapsed / duration);
		if (elapsed >= duration)
			enabled = false;
	}
}
