/*
 * Wraps AdColony video ads. Start registers the callbacks and configures both zones. ShowVideo
 * plays a plain ad from the second zone, and ShowRewardedVideo plays a rewarded (V4VC) ad from the
 * first. Starting an ad pauses the game by setting timeScale to 0 and marks a video as playing.
 * Either AdColony callback routes to Finish, which restores timeScale, stores ok/name/amount and
 * raises Finished. Callers should check the matching CanShow method first and read the result
 * properties inside their Finished handler.
 */
using UnityEngine;
using System;
using Fenvaria;

public class AdColonyHelper : MonoBehaviour {
	public System.Action Finished;

	[Header("AdColony")]
	public string adColonyAppID = "YOUR_ADCOLONY_APP_ID";
	public string adColonyZoneID = "YOUR_ADCOLONY_ZONE_ID";
	public string adColonyZoneID2 = "YOUR_ADCOLONY_ZONE_ID_2";

	// Vars to control the reward params
	private bool _ok;
	private string _name;
	private int _amount;

	private bool _finishCalled;
	private bool _isShowingVideo;

	public static AdColonyHelper instance {
		get;
		private set;
	}
	
	void Awake() {
		instance = this;
	}

	void Start() {
		print("[i] Configuring AdColony");
		AdColony.OnVideoFinished = OnVideoFinished;
		AdColony.OnV4VCResult    = OnV4VCResult;
		AdColony.Configure( "version:1.0.4,store:google", adColonyAppID, new string[] { adColonyZoneID, adColonyZoneID2 } );
	}

	public bool ok { get; private set; }
	public string name { get; private set; }
	public int amount { get; private set; }

	/// <summary>
	/// _finishCalled makes this run once per shown video, so duplicate callbacks raise Finished
	/// only once. The defaults describe a failed result with no reward.
	/// </summary>
	void Finish(bool ok=false, string name="", int amount=-1) {
		if (_finishCalled) {
			return;
		}
		_finishCalled = true;
		_isShowingVideo = false;

		// Unpause game
		Time.timeScale = 1.0f;
		
		this.ok = ok;
		this.name = name;
		this.amount = amount;
		if (Finished != null) Finished();
	}

	public bool CanShowVideo() {
		if (_isShowingVideo) {
			Debug.Log("CanShowVideo(): already showing video!");
			return false;
		}
		bool a = AdColony.IsVideoAvailable(adColonyZoneID2);
		if (!a) {
			Debug.Log("Video not available, zone state: " + AdColony.StatusForZone(adColonyZoneID2));
		}
		return a;
	}
	public void ShowVideo() {
		if (!CanShowVideo()) {
			return;
		}

		// The result is reset before the ad starts, so a Finished handler never sees the previous
		// video's reward.
		ok = false;
		name = string.Empty;
		amount = -1;
		_finishCalled = false;
		_isShowingVideo = true;
		Time.timeScale = 0;
		AdColony.ShowVideoAd(adColonyZoneID2);
	}
	public bool IsShowingVideo() {
		return _isShowingVideo;
	}


	public bool CanShowRewardedVideo() {
		if (_isShowingVideo) {
			return false;
		}
		return AdColony.IsV4VCAvailable(adColonyZoneID);
	}
	public void ShowRewardedVideo() {
		if (!CanShowRewardedVideo()) {
			return;
		}
		ok = false;
		name = string.Empty;
		amount = -1;
		PlayV4VCAd(adColonyZoneID, false, false);
	}

	/// <summary>
	/// With prePopup, OfferV4VC is used, otherwise ShowV4VC. When no ad is available, the game is
	/// neither paused nor flagged as showing.
	/// </summary>
	void PlayV4VCAd(string zoneID, bool prePopup, bool postPopup) {
		if(AdColony.IsV4VCAvailable(zoneID)) {
			_finishCalled = false;
			_isShowingVideo = true;
			Time.timeScale = 0;
			Debug.Log("Play AdColony V4VC Ad");
			if (prePopup) {
				AdColony.OfferV4VC(postPopup, zoneID);
			} else {
				AdColony.ShowV4VC(postPopup, zoneID);
			}
		} else {
			Debug.Log("V4VC Ad Not Available");
		}
	}

	void OnV4VCResult(bool success, string name, int amount) {
		if(success){
			Debug.Log("V4VC SUCCESS: name = " + name + ", amount = " + amount);
			Finish(ok: true, name: name, amount: amount);
		} else {
			Debug.LogWarning("V4VC FAILED!");
			Finish();
		}
	}

	void OnVideoFinished( bool ad_was_shown ) {
		Debug.Log("On Video Finished");
		// A plain video reports ok as true whether or not ad_was_shown, with name "" and amount
		// -1.
		Finish(ok: true);
	}
}
