/*
 * Bobs the object up and down around its starting position on a sine wave.
 */
using UnityEngine;

public class AnimFluctuate : MonoBehaviour {

	public float amplitude = 1.0f;
	public float pulsation = 1.5f;

	float _phase;
	Vector3 _initialPosition;

	void Start () {
		_initialPosition = transform.position;
		// The random phase offset keeps copies out of step.
		_phase = Random.Range(0.0f, 180.0f);
	}

	void Update () {
		var y = amplitude * Mathf.Sin(pulsation * Time.time + _phase);
		transform.position = _initialPosition + y * Vector3.up;
	}
}
