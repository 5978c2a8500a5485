// Stand-in for the Google Mobile Ads plugin: the request and size types its client interfaces name, and
// an interstitial client that loads at once with no network and prints when it is shown.
using UnityEngine;

namespace GoogleMobileAds.Api {
	public class AdRequest {
	}

	public class AdSize {
	}
}

namespace GoogleMobileAds.Common {
	internal class InterstitialClient : IGoogleMobileAdsInterstitialClient {
		private string adUnitId;
		private bool loaded;

		public void CreateInterstitialAd(string adUnitId) {
			this.adUnitId = adUnitId;
		}

		public void LoadAd(Api.AdRequest request) {
			loaded = true;
			Debug.Log("Interstitial loaded: " + adUnitId);
		}

		public bool IsLoaded() {
			return loaded;
		}

		public void ShowInterstitial() {
			loaded = false;
			Debug.Log("Interstitial shown: " + adUnitId);
		}

		public void DestroyInterstitial() {
			loaded = false;
		}
	}
}
