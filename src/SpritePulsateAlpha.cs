/*
 * Pulses the sprite's alpha between min and max each frame, with pulsation setting how fast the
 * sine advances over Time.time.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class SpritePulsateAlpha : MonoBehaviour {
	SpriteRenderer _sr;
	public float min;
	public float pulsation = 1;
	public float max = 1;
	
	void Start () {
		_sr = GetComponent<SpriteRenderer>();
	}
	
	void Update () {
		var color = _sr.color;
		color.a = min + (max - min) * (Mathf.Sin(pulsation * Time.time) + 1) / 2;
		_sr.color = color;
	}
}
