/*
 * Sets local scale per axis to 1 plus amplitude times a sine of time, so the defaults swing the
 * scale between 0.9 and 1.1.
 */
using UnityEngine;

public class AnimPulsate : MonoBehaviour {

	public Vector3 amplitude = new Vector3(0.1f, 0.1f, 0.1f);
	public Vector3 pulsation = new Vector3(1.0f, 1.0f, 1.0f);

	void Start () {
	}

	void Update () {
		var ampl = new Vector3(
			1 + amplitude.x * Mathf.Sin(pulsation.x * Time.time),
			1 + amplitude.y * Mathf.Sin(pulsation.y * Time.time),
			1 + amplitude.z * Mathf.Sin(pulsation.z * Time.time));
		transform.localScale = ampl;
	}
}
