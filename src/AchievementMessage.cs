using UnityEngine;
using UnityEngine.UI;

public class AchievementMessage: MonoBehaviour {
    [Header("Parts")]
    public Image image;
    public Text label;

    // Properties

    public bool isOpen { get; private set; }

    // Difference between level.time and this time at which the reward
    // message starts fading away
    private float closeTime;

    // Higher level refinement of the reward message. Attempts to open it while
    // it's open cancels the current message and opens a new one.
    public void Show(float duration, string text, Sprite img = null) {
        gameObject.SetActive(true);

        // If there's an image, show it. If not, hide the ImageLabel.
        if (img != null) {
            image.sprite = img;
            image.SetNativeSize();
            image.gameObject.SetActive(true);
        } else {
            image.gameObject.SetActive(false);
        }

        // Play the open animation (Update will trigger the close animation)
        label.text = text;
        closeTime = Time.time + duration;
        // A repeat call while open only swaps the text and image and moves closeTime later. The
        // open animation is not replayed.
        if (!isOpen) {
            isOpen = true;
            Fenvaria.UiAnimation.Play(label.gameObject, "open", null);
        }
    }

    void Start() {
    }

    void Update() {
        // Uses scaled time, so the message stays up while Time.timeScale is 0. Clearing isOpen
        // makes the close animation play only once.
        if (isOpen && Time.time > closeTime) {
            isOpen = false;
            Fenvaria.UiAnimation.Play(label.gameObject, "close", delegate {
            });
        }
    }
}
