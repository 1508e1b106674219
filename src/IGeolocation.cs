using System;

/// <summary>
/// Looks up the country of this device.
/// </summary>
public interface IGeolocation
{
	IGeolocation SetURL(string url);
	void QueryGeoData(Action onError, Action<GeoData> onSuccess);
}
