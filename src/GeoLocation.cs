/*
 * Fetches a JSON document from a configured URL and parses its country_code field into GeoData,
 * reporting failure through a callback. A flag lets only one request run at a time.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class GeoData {
	/// <summary>
	/// The field name must match the JSON key, because JsonUtility maps serialized fields by name.
	/// </summary>
	[SerializeField]
	private string country_code;

	public GeoData(string cc) {
		country_code = cc;
	}

	public string countryCode { get { return country_code; } }
}

public class Geolocation : MonoBehaviour, IGeolocation {
	[SerializeField]
	string url;

	private bool isRequesting;

	private void Awake() {
		isRequesting = false;
	}

	public IGeolocation SetURL(string url) {
		this.url = url;
		return this;
	}

	public void QueryGeoData(Action onError, Action<GeoData> onSuccess) {
		// Calls made while a request is running are ignored, and neither callback fires for them.
		if (isRequesting) return;
		isRequesting = true;
		StartCoroutine(GetGeoInfo(onError, onSuccess));
	}

	private IEnumerator GetGeoInfo(Action onError, Action<GeoData> onSuccess) {
		var www = UnityWebRequest.Get(url);
		yield return www.Send();

		if(www.isError) {
			isRequesting = false;
			onError();
			yield break;
		}

		// A parse failure, or an exception thrown by onSuccess itself, is routed to onError.
		try {
			onSuccess(JsonUtility.FromJson<GeoData>(www.downloadHandler.text));
		} catch {
			onError();
		}

		isRequesting = false;
	}
}
