using GoogleMobileAds.Api;
using GoogleMobileAds.Common;

/// <summary>
/// Keeps one interstitial ad ready: initInterstitial replaces it with a newly loaded one, showAds shows it
/// once it has loaded.
/// </summary>
public static class AdsManager {
	private const string interstitialUnitId = "ca-app-pub-3940256099942544/1033173712";
	private static IGoogleMobileAdsInterstitialClient interstitial;

	public static void initInterstitial(){
		if (interstitial != null) {
			interstitial.DestroyInterstitial ();
		}
		interstitial = new InterstitialClient ();
		interstitial.CreateInterstitialAd (interstitialUnitId);
		interstitial.LoadAd (new AdRequest ());
	}

	public static void showAds(){
		if (interstitial != null && interstitial.IsLoaded ()) {
			interstitial.ShowInterstitial ();
		}
	}
}
