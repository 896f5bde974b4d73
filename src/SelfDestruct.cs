using UnityEngine;

/// <summary>
/// Destroys its object lifetime seconds after it starts.
/// </summary>
public class SelfDestruct : MonoBehaviour
{
    public float lifetime;

    void Start()
    {
        Destroy(gameObject, lifetime);
    }
}
