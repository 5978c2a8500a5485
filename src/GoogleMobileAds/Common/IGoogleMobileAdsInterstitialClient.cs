using UnityEngine;
using GoogleMobileAds.Api;
using GoogleMobileAds.Common;

namespace GoogleMobileAds.Common
{
	/// <summary>
	/// Interstitial client contract; being internal, only this assembly can implement or call it.
	/// </summary>
	internal interface IGoogleMobileAdsInterstitialClient
	{
		// Creates a Interstitial ad.
		void CreateInterstitialAd(string adUnitId);

		// Loads a Interstitial ad.
		void LoadAd(AdRequest request);

		// Returns true if the ad is loaded and ready to be displayed.
		bool IsLoaded();

		// Displays the interstitial ad.
		void ShowInterstitial();

		// Destroys the interstitial ad.
		void DestroyInterstitial();

	}
}
