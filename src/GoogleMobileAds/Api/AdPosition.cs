using UnityEngine;
using GoogleMobileAds.Api;
using GoogleMobileAds.Common;

namespace GoogleMobileAds.Api
{
	// Defines the standard positions that the BannerView can be placed on the screen.
	public enum AdPosition
	{
		/// <summary>
		/// Screen anchor for CreateBannerView; member order gives the values zero to five.
		/// </summary>
		Top,
		Bottom,
		TopLeft,
		TopRight,
		BottomLeft,
		BottomRight
	}
}
