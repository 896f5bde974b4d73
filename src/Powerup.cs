/*
 * A pickup the player collects by proximity: Update checks the full 3D distance to the player each
 * frame, and once it is inside triggerDistance, Collect passes the powerup to the player, removes
 * it through a zero-lifetime SelfDestruct and spawns a copy of the shared collect effect at its
 * place.
 */
using UnityEngine;

public class Powerup : MonoBehaviour
{
    public PowerupType powerupType;
    public float value = 1;
    public float triggerDistance = 10;

    bool _collected;

    private void Start() {}

    private void Update()
    {
        if (!_collected)
        {
            var distance = Main.instance.player.transform.position - transform.position;
            if (distance.magnitude < triggerDistance)
            {
                Collect();
            }
        }
    }

    private void Collect()
    {
        // Set first so that later frames skip the distance test and the player receives it only
        // once.
        _collected = true;
        Main.instance.player.Collect(this);

        var selfDestruct = gameObject.AddComponent<SelfDestruct>();
        selfDestruct.lifetime = 0;

        var newSfx = GameObject.Instantiate(Main.instance.gemCollect);
        newSfx.SetActive(true);
        newSfx.transform.forward = transform.forward;
        newSfx.transform.position = transform.position;
    }

    public enum PowerupType { Gem, EyeOfEvil, ImmortalSoul }
}
