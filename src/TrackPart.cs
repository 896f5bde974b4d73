using UnityEngine;

/// <summary>
/// One straight piece of the zig-zag track: it starts at its object's position and runs length
/// along direction, width wide.
/// </summary>
public class TrackPart : MonoBehaviour
{
    public Vector3 direction = Vector3.forward;
    public float length;
    public float width;

    public Vector3 end
    {
        get { return transform.position + direction * length; }
    }

    /// <summary>
    /// Whether a point lies on this part, the square of the corners at both ends included.
    /// </summary>
    public bool Contains(Vector3 point)
    {
        var d = point - transform.position;
        var along = Vector3.Dot(d, direction);
        var across = Vector3.Dot(d, Vector3.Cross(Vector3.up, direction));
        return along >= -width / 2 && along <= length + width / 2 && Mathf.Abs(across) <= width / 2;
    }
}
