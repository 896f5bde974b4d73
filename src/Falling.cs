/*
 * Drops the object, with its sound, when the player comes within triggerDistance; a roll at start
 * may remove this behaviour.
 */
using UnityEngine;

[RequireComponent(typeof (AudioSource))]
public class Falling : MonoBehaviour {
    private AudioSource _audioSource;

    private bool _triggered;
    [Range(0, 100)] public int probability = 100;
    public float triggerDistance = 20f;

    public bool removeCollider = true;

    private void Awake()
    {
        _audioSource = GetComponent<AudioSource>();
    }

    private void Start () 
    {
        // Integer Range yields 0–99, so probability 30 keeps it on 31 of 100 rolls; only this
        // component is destroyed, not the object.
        if (Random.Range(0, 100) > probability)
            Destroy(this);
    }

    private void Update () 
    {
        if (_triggered) return;

        var dist = (Main.instance.player.transform.position - transform.position).magnitude;

        if (dist > triggerDistance)
            return;

        // Set first so the Rigidbody is added just once.
        _triggered = true;
        gameObject.AddComponent<Rigidbody>();
        _audioSource.Play();

        if (removeCollider)
        {
            var col = GetComponent<Collider>();
            if (col != null)
                col.enabled = false;
        }
    }
}
