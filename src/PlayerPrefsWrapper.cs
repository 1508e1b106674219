/*
 * Implements IPrefs by forwarding every call straight to Unity's static PlayerPrefs store, so
 * callers can depend on the interface instead of the static class. Nothing is cached here, and
 * Save is the call that flushes pending writes to persistent storage.
 */
using UnityEngine;

public class PlayerPrefsWrapper : IPrefs {
    public PlayerPrefsWrapper() {
    }

    public void DeleteAll() {
        PlayerPrefs.DeleteAll();
    }

    public void DeleteKey(string key) {
        PlayerPrefs.DeleteKey(key);
    }

    /// <summary>
    /// The one-argument getters fall back to 0 for floats, 0 for ints and an empty string for
    /// strings when the key is absent.
    /// </summary>
    public float GetFloat(string key) {
        return PlayerPrefs.GetFloat(key, 0);
    }

    public float GetFloat(string key, float defaultValue) {
        return PlayerPrefs.GetFloat(key, defaultValue);
    }

    public int GetInt(string key) {
        return PlayerPrefs.GetInt(key, 0);
    }

    public int GetInt(string key, int defaultValue) {
        return PlayerPrefs.GetInt(key, defaultValue);
    }

    public string GetString(string key) {
        return PlayerPrefs.GetString(key, string.Empty);
    }

    public string GetString(string key, string defaultValue) {
        return PlayerPrefs.GetString(key, defaultValue);
    }

    public bool HasKey(string key) {
        return PlayerPrefs.HasKey(key);
    }

    public void Save() {
        PlayerPrefs.Save();
    }

    public void SetFloat(string key, float value) {
        PlayerPrefs.SetFloat(key, value);
    }

    public void SetInt(string key, int value) {
        PlayerPrefs.SetInt(key, value);
    }

    public void SetString(string key, string value) {
        PlayerPrefs.SetString(key, value);
    }
}
