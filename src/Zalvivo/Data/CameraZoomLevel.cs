namespace Zalvivo.Data
{
	/// <summary>
	/// Ordered from far to near: MobileTouchCamera compares levels.
	/// </summary>
	public enum CameraZoomLevel
	{
		NONE,
		OVERVIEW,
		NORMAL,
		CONSUMER,
		DETAIL
	}
}
