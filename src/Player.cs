/*
 * Moves the runner each frame while it is alive. A click flips its direction between forward and
 * right, the distance run is added to meters, and the track is asked to extend itself. The run
 * ends once no track part holds the runner's position. Reset needs the track built: a new run
 * takes its safe point from the track's first part, and a continued run reuses the one last stored
 * through SafeAt. Collect turns powerups into score, hellometer fill or credits, and shows a
 * floating text.
 */
using UnityEngine;

/// <summary>
/// The runner: runs along its direction, turns between forward and right on a tap, collects
/// powerups, and dies when it leaves the track.
/// </summary>
public class Player : MonoBehaviour
{
    public class SafePosition
    {
        public Vector3 position;
        public Vector3 direction;
        public TrackPart trackPart;
    }

    public float speed = 8f;

    public int score { get; private set; }
    public float meters { get; private set; }
    public bool isKingOfHell { get; private set; }

    Vector3 _direction = Vector3.forward;
    SafePosition _safePosition;
    bool _alive;

    /// <summary>
    /// A new run starts at the track's first part with nothing counted; a continued one goes back
    /// to the last safe position.
    /// </summary>
    public void Reset(bool cont)
    {
        if (!cont)
        {
            score = 0;
            meters = 0;
            isKingOfHell = false;
            var first = Main.instance.track.firstPart;
            SafeAt(first.transform.position, first.direction, first);
        }

        // On a continued run _safePosition must already be set, by an earlier new run or by
        // SafeAt; until then it is null.
        transform.position = _safePosition.position;
        _direction = _safePosition.direction;
        transform.forward = _direction;
        _alive = true;
        Main.instance.mainCamera.cameraMode = MainCamera.Mode.TrackPlayer;
    }

    void Update()
    {
        if (!_alive)
        {
            return;
        }

        // Taps are ignored while Time.timeScale is zero.
        if (Input.GetMouseButtonDown(0) && Time.timeScale > 0)
        {
            _direction = _direction == Vector3.forward ? Vector3.right : Vector3.forward;
            transform.forward = _direction;
        }

        var step = speed * Time.deltaTime;
        transform.position += _direction * step;
        meters += step;
        Main.instance.track.CreateNeededParts();

        if (!Main.instance.track.Contains(transform.position))
        {
            Die(1);
        }
    }

    public void Die(int cause)
    {
        // Later deaths are ignored until Reset sets _alive again, so Died is triggered once per
        // run.
        if (!_alive)
        {
            return;
        }
        _alive = false;
        gameObject.SetActive(false);
        Main.instance.Trigger("Died");
    }

    public void SafeAt(Vector3 position, Vector3 direction, TrackPart trackPart)
    {
        _safePosition = new SafePosition { position = position, direction = direction, trackPart = trackPart };
    }

    public SafePosition GetSafePosition()
    {
        return _safePosition;
    }

    public void Collect(Powerup powerup)
    {
        string text;
        if (powerup.powerupType == Powerup.PowerupType.Gem)
        {
            score += (int)powerup.value;
            text = "+" + (int)powerup.value;
        }
        else if (powerup.powerupType == Powerup.PowerupType.EyeOfEvil)
        {
            var hellometer = Main.instance.hellometer;
            // The fill is capped at 1, e.g. 0.9 plus an eye worth 0.2 gives 1 and crowns the
            // player; isKingOfHell keeps KingOfHell from firing twice.
            hellometer.fillAmount = Mathf.Min(1f, hellometer.fillAmount + powerup.value);
            text = "Eye of Evil";
            if (hellometer.fillAmount >= 1f && !isKingOfHell)
            {
                isKingOfHell = true;
                Main.instance.Trigger("KingOfHell");
            }
        }
        else
        {
            Main.instance.GiveCredits((int)powerup.value);
            text = "+" + (int)powerup.value + " credit";
        }

        Main.instance.DoFloatingText(text, powerup.transform.position);
        Fenvaria.AchievementsManager.instance.Trigger(powerup.powerupType.ToString());
    }
}
