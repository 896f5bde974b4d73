/*
 * Marks a checkpoint: once the player comes within 6 units horizontally, it passes its position
 * and its parent TrackPart's direction to the player's SafeAt, then removes this component.
 */
using UnityEngine;

public class SafePoint: MonoBehaviour {
    private bool Check() {
        var distance = Main.instance.player.transform.position - transform.position;
        distance.y = 0;

        if (distance.magnitude < 6) {
            return true;
        } else {
            return false;
        }
    }

	private void Start() {}

	private void Update() {
        if (Check()) {
            var currentTurn = transform.parent.GetComponent<TrackPart>();

            Main.instance.player.SafeAt(transform.position, currentTurn.direction, currentTurn);
            Destroy(this);
        }
	}
}
