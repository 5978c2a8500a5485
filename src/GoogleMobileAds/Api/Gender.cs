/*
 * Lists gender values; Unknown is first, so it is the default value.
 */
namespace GoogleMobileAds.Api
{
	#region ENUM Gender

	public enum Gender
	{
		Unknown,
		Male,
		Female
	}
	#endregion /// ENUM Gender
}
