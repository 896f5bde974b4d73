/*
 * Keeps a target hidden until the player comes within triggerDistance. It then reveals the target
 * once, growing it from 0.3 to full scale over 0.7 seconds, and plays a clip at a random pitch.
 */
using UnityEngine;

public class AppearOutOfThinAir: MonoBehaviour {

	public GameObject target;
	public GameObject fx;
	public AudioClip audioClip;
	public bool killer;
	
	bool _triggered;
	AudioSource _audioSource;

	[Range(0, 100)]
	public int probability = 100;
	public float triggerDistance = 15.0f;
	public float killingHeight = 1.0f;

	void Awake() {
		target.SetActive(false);
	}

	void Start() {
		_audioSource = GetComponent<AudioSource>();

		// Removes only this component, so the target stays hidden. At 100 the component always
		// stays, because Random.Range(0, 100) returns at most 99.
		if (Random.Range(0, 100) > probability) {
			Destroy(this);
		}
	}

	void Update () {
		if (_triggered) return;

		// make the mysterious object appear if player gets close enough
		var o = Main.instance.player.transform.position - transform.position;
		var dist = o.magnitude;
		if (dist > triggerDistance) return;
		
		_triggered = true;

		// Unparenting keeps the effect at its current world position, independent of this object.
		fx.transform.SetParent(null, true);
		target.SetActive(true);

		target.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
		LeanTween.scale(target, new Vector3(1.0f, 1.0f, 1.0f), 0.7f).setEase(LeanTweenType.easeOutQuad);
		
		_audioSource.pitch = Random.Range(0.9f, 1.2f);
		_audioSource.PlayOneShot(audioClip);
	}
}
