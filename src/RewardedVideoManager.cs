/*
 * Runs a rewarded video flow as a small state machine over three popups on one layer. Run shows
 * the fail popup if AdColonyHelper has no video; otherwise it registers a finish callback and
 * shows the offer. Accepting the offer starts the video, and the callback then grants credits with
 * the success popup or shows the fail popup. Every OK or cancel button ends in Finish. Transitions
 * are logged as analytics events through Main.
 */
using UnityEngine;
using UnityEngine.UI;

public class RewardedVideoManager : MonoBehaviour {
	public enum State {Idle, PrePopup, Video, PostPopup, FailPopup};

	public RectTransform layer;

	[Header("Pre Popup")]
	public RectTransform prePopup;
	public Text prePopupText;

	[Header("Post Popup")]
	public RectTransform postPopup;
	public Text postPopupText;

	[Header("Fail Popup")]
	public RectTransform failPopup;
	public Text failPopupText;

	/// <summary>
	/// True from Run until Finish, and CanRun refuses a new run while it is set.
	/// </summary>
	public bool running {get; private set;}
	State _state;
	public State state {
		get {return _state;}
		private set {
			_state = value;
		}
	}

	[Header("Messages")]
	public string offerMessage = "Watch a video and earn 3 credits";
	public string successMessage = "You earned 3 credits";
	public string noVideoMessage = "Sorry, no video ads to show at this time. Try again later!";
	public string videoErrorMessage = "Sorry, we've had a problem showing your video";

	public bool CanRun() {
		if (running) {
			return false;
		}

		return true;
	}

	public bool HasRewardedVideoToShow() {
		return AdColonyHelper.instance.CanShowRewardedVideo();
	}

	public void Run() {
		if (!CanRun()) {
			return;
		}

		Main.instance.googleAnalytics.LogEvent("App", "RewardedVideo.Run", string.Empty, 0);
		// All three popups are hidden first, so only the one chosen below is visible on the
		// freshly shown layer.
		layer.gameObject.SetActive(true);
		prePopup.gameObject.SetActive(false);
		postPopup.gameObject.SetActive(false);
		failPopup.gameObject.SetActive(false);
		running = true;

		if (!HasRewardedVideoToShow()) {
			print("doing fail popup");
			Main.instance.googleAnalytics.LogEvent("App", "RewardedVideo.Failed.NoVideoAd", string.Empty, 0);
			DoFailPopup(noVideoMessage);
		} else {
			// The callback is set only when a video is available; Finish puts it back to null.
			AdColonyHelper.instance.Finished = OnAdColonyHelperFinished;
			DoPrePopup(offerMessage);
		}
	}

	private void DoFailPopup(string text) {
		state = State.FailPopup;
		// Every popup message passes through Tr.anslate before it is shown.
		failPopupText.text = Tr.anslate(text);
		failPopup.gameObject.SetActive(true);
	}

	public void FailPopupOkButtonClicked() {
		print("fail popup ok button clicked");
		Finish();
	}

	private void DoPrePopup(string text) {
		state = State.PrePopup;
		prePopupText.text = Tr.anslate(text);
		prePopup.gameObject.SetActive(true);
	}

	public void PrePopupOkButtonClicked() {
		print("pre popup ok button clicked");
		Main.instance.googleAnalytics.LogEvent("App", "RewardedVideo.OfferAccepted", string.Empty, 0);
		DoShowVideo();
	}

	public void PrePopupCancelButtonClicked() {
		print("pre popup cancel button clicked");
		Main.instance.googleAnalytics.LogEvent("App", "RewardedVideo.OfferRejected", string.Empty, 0);
		Finish();
	}
	
	private void DoShowVideo() {
		// Only the offer popup is hidden here; the layer stays active while the video plays.
		prePopup.gameObject.SetActive(false);
		state = State.Video;
		AdColonyHelper.instance.ShowRewardedVideo();
	}

	private void OnAdColonyHelperFinished() {
		// Credits come from the amount AdColonyHelper reports, and that same amount is logged as
		// the event value.
		if (AdColonyHelper.instance.ok) {
			DoPostPopup(successMessage);
			int amount = AdColonyHelper.instance.amount;
			Main.instance.GiveCredits(amount);
			Main.instance.googleAnalytics.LogEvent("App", "RewardedVideo.Success", string.Empty, amount);
		} else {
			Main.instance.googleAnalytics.LogEvent("App", "RewardedVideo.Failed.VideoError", string.Empty, 0);
			DoFailPopup(videoErrorMessage);
		}
	}

	private void DoPostPopup(string text) {
		state = State.PostPopup;
		postPopupText.text = Tr.anslate(text);
		postPopup.gameObject.SetActive(true);
	}

	public void PostPopupOkButtonClicked() {
		Finish();
	}

	/// <summary>
	/// The shared exit for the fail, cancel and post-popup buttons. It leaves each popup's own
	/// active flag as it is, and Run resets those flags on the next start.
	/// </summary>
	public void Finish() {
		AdColonyHelper.instance.Finished = null;
		running = false;
		state = State.Idle;
		layer.gameObject.SetActive(false);
	}

	void Start () {
		// The layer stays hidden until Run activates it.
		layer.gameObject.SetActive(false);
		prePopup.gameObject.SetActive(false);
		postPopup.gameObject.SetActive(false);
	}
	
	void Update () {

	}
}
