using UnityEngine;
using UnityEngine.UI;

namespace Fenvaria {
/// <summary>
/// Component that translate a text component.
/// </summary>
public class TrText : MonoBehaviour {

    /// <summary>
    /// The target text to be translated.
    /// </summary>
    public Text targetText;

    /// <summary>
    /// Translation key.
    /// </summary>
    public string tr;

    /// <summary>
    /// If no target text has been set up, try to pick it from an attached
    /// Text component.
    /// </summary>
    private void Awake() {
        if (targetText == null) {
            targetText = GetComponent<Text>();
            if (targetText == null) {
                Debug.LogError("[!] No explicit or implicit target Text component!");
            }
        }
    }

    /// <summary>
    /// Translate the target text upon start.
    /// </summary>
    private void Start() {
        if (targetText != null) {
            targetText.text = Tr.anslate(tr);
        }
    }
}
}
