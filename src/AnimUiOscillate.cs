/*
 * Moves a UI element around its starting anchored position with separate cosine offsets per axis.
 * The defaults swing it 10 units up and down.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class AnimUiOscillate : MonoBehaviour {

	public Vector2 amplitude = new Vector2(0.0f, 10.0f);
	public Vector2 pulsation = new Vector2(1.0f, 1.0f);

	RectTransform _rectTransform;
	Vector2 _initialAnchoredPosition;

	void Start () {
		_rectTransform = GetComponent<RectTransform>();
		_initialAnchoredPosition = _rectTransform.anchoredPosition;
	}

	void Update () {
		var dx = amplitude.x * Mathf.Cos(pulsation.x * Time.time);
		var dy = amplitude.y * Mathf.Cos(pulsation.y * Time.time);
		_rectTransform.anchoredPosition = _initialAnchoredPosition + new Vector2(dx, dy);
	}
}
