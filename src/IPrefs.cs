/// <summary>
/// Stored settings by key.
/// </summary>
public interface IPrefs
{
	bool HasKey(string key);
	int GetInt(string key);
	void SetInt(string key, int value);
	string GetString(string key);
	void SetString(string key, string value);
}
