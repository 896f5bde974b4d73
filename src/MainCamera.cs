using UnityEngine;

/// <summary>
/// Follows the player, or a fixed target while a continue shows the last safe point.
/// </summary>
public class MainCamera : MonoBehaviour
{
    public enum Mode { TrackPlayer, TrackTarget }

    public Mode cameraMode;
    public Vector3 target;
    public Vector3 offset = new Vector3(-12f, 20f, -12f);

    void Update()
    {
        var at = cameraMode == Mode.TrackPlayer ? Main.instance.player.transform.position : target;
        transform.position = at + offset;
    }
}
