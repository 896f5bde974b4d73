/*
 * Keeps the TrackParts in the order they were laid. Reset destroys them and lays a first part at
 * the origin, going forward. CreateNeededParts, called each frame by the player, adds parts at the
 * last part's end with the direction flipped, until that end is lookAhead away. Contains asks
 * every part. Any part but the first rolls powerupProbability for one powerup at a random point
 * along it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lays the zig-zag track ahead of the player: parts joined end to start, turning between forward
/// and right, each with a safe point at its start and, at random, powerups along it.
/// </summary>
public class Track : MonoBehaviour
{
    public float width = 4f;
    public float firstLength = 16f;
    public float minLength = 4f;
    public float maxLength = 14f;
    public float lookAhead = 60f;
    [Range(0, 100)] public int powerupProbability = 60;

    List<TrackPart> _parts = new List<TrackPart>();

    public TrackPart firstPart
    {
        get { return _parts.Count > 0 ? _parts[0] : null; }
    }

    public List<TrackPart> parts
    {
        get { return _parts; }
    }

    public void Reset()
    {
        foreach (var part in _parts)
        {
            Destroy(part.gameObject);
        }
        _parts.Clear();
        AddPart(Vector3.zero, Vector3.forward, firstLength, false);
    }

    public void CreateNeededParts()
    {
        var player = Main.instance.player.transform.position;
        // Needs at least one part, so Reset must run first.
        var last = _parts[_parts.Count - 1];
        // This is a straight-line distance, e.g. with the player at the origin the first end lies
        // 16 away, so parts of 4 to 14 are added until an end lies 60 or more away.
        while ((last.end - player).magnitude < lookAhead)
        {
            var direction = last.direction == Vector3.forward ? Vector3.right : Vector3.forward;
            last = AddPart(last.end, direction, Random.Range(minLength, maxLength), true);
        }
    }

    public bool Contains(Vector3 point)
    {
        foreach (var part in _parts)
        {
            if (part.Contains(point))
            {
                return true;
            }
        }
        return false;
    }

    TrackPart AddPart(Vector3 start, Vector3 direction, float length, bool powerups)
    {
        var o = new GameObject("TrackPart");
        o.transform.SetParent(transform, false);
        o.transform.position = start;
        var part = o.AddComponent<TrackPart>();
        part.direction = direction;
        part.length = length;
        part.width = width;
        _parts.Add(part);

        var safePoint = new GameObject("SafePoint");
        safePoint.transform.SetParent(o.transform, false);
        safePoint.AddComponent<SafePoint>();

        if (powerups && Random.Range(0, 100) < powerupProbability)
        {
            AddPowerup(part, start + direction * Random.Range(1f, length));
        }
        return part;
    }

    void AddPowerup(TrackPart part, Vector3 at)
    {
        var roll = Random.Range(0, 100);
        // The roll is 0 to 99: 0 to 79 gives a gem, 80 to 96 an eye, 97 to 99 a soul.
        var type = roll < 80 ? Powerup.PowerupType.Gem : roll < 97 ? Powerup.PowerupType.EyeOfEvil : Powerup.PowerupType.ImmortalSoul;

        var o = new GameObject(type.ToString());
        o.transform.SetParent(part.transform, false);
        o.transform.position = at + 0.5f * Vector3.up;
        var powerup = o.AddComponent<Powerup>();
        powerup.powerupType = type;
        powerup.value = type == Powerup.PowerupType.EyeOfEvil ? 0.2f : 1f;
        powerup.triggerDistance = width / 2;
    }
}
