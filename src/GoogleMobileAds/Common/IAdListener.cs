using UnityEngine;
using GoogleMobileAds.Common;

namespace GoogleMobileAds.Common
{
	// Receives the lifecycle events of an ad.
	internal interface IAdListener
	{
		// This method is invoked when an ad request has successfully loaded an ad.
		void FireAdLoaded();

		// This method is invoked when an ad request fails to load.
		void FireAdFailedToLoad(string message);

		// This method is invoked when an ad opens an overlay that covers the screen.
		void FireAdOpened();

		// This method is invoked when an ad removes the overlay that covers the screen.
		void FireAdClosed();

		// This method is invoked prior to the ad closing. This method allows the
		// application to optionally handle the imminent closing of an ad, as
		// an alternative to closing.
		void FireAdClosing();

		// This method is invoked when an ad action has left the application (for
		// example, launching the user's web browser).
		void FireAdLeftApplication();
	}
}
