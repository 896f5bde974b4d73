/*
 * Spins the object about its local up axis at angularVelocity degrees per second.
 */
using UnityEngine;

public class AnimRotate : MonoBehaviour {

	private float _angle;

	public float angularVelocity = 1.0f;

	void Start () {
	}

	void Update () {
		_angle += angularVelocity * Time.deltaTime;
		transform.localRotation = Quaternion.AngleAxis(_angle, Vector3.up);
	}

}
