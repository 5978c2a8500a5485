using UnityEngine;
using GoogleMobileAds.Api;
using GoogleMobileAds.Common;

namespace GoogleMobileAds.Common
{
	/// <summary>
	/// Banner client contract; being internal, only this assembly can implement or call it.
	/// </summary>
	internal interface IGoogleMobileAdsBannerClient
	{
		// Creates a banner ad.
		void CreateBannerView(string adUnitId, AdSize adSize, AdPosition position);

		// Loads a banner ad.
		void LoadAd(AdRequest request);

		// Shows the banner ad on the screen.
		void ShowBannerView();

		// Hides the banner ad. The banner can be shown again by calling "show".
		void HideBannerView();

		// Destroys the banner ad.
		void DestroyBannerView();
	}
}
