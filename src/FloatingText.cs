using UnityEngine;

/// <summary>
/// A text that floats up from where something was collected.
/// </summary>
public class FloatingText : MonoBehaviour
{
    public string text;
}
