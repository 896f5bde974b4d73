/*
 * A UI overlay whose close and action buttons start disabled each time it is activated and unlock
 * after their own timeouts; a button click reports through closed and then deactivates the object.
 */
using UnityEngine;
using UnityEngine.UI;


namespace Fenvaria
{
	public class NagScreen : MonoBehaviour
	{
		[Header ("Close button")]
		[Range (0, 30)]
		public float closeButtonTimeout;
		public Button closeButton;

		[Range (0, 30)]
		[Header ("Action button")]
		public float actionButtonTimeout;
		public Button actionButton;

		public Text countdownText;

		public System.Action<bool> closed;

		void OnEnable ()
		{
			// Runs on every activation, so each showing restarts both timers; with
			// closeButtonTimeout 5 the close button unlocks 5 seconds after the screen appears.
			closeButton.interactable = false;
			actionButton.interactable = false;
			// Invoke calls methods by name, so renaming EnableCloseButton or EnableActionButton
			// silently stops the unlock.
			Invoke ("EnableCloseButton", closeButtonTimeout);
			Invoke ("EnableActionButton", actionButtonTimeout);
		}

		void EnableActionButton ()
		{
			actionButton.interactable = true;
		}

		void EnableCloseButton ()
		{
			closeButton.interactable = true;
		}
	
		/// <summary>
		/// closed is called before deactivation, with ok passed through as the button wiring
		/// supplies it.
		/// </summary>
		public void ButtonClicked (bool ok)
		{
			if (closed != null) {
				closed (ok);
			}
			gameObject.SetActive (false);
		}
	}
}
