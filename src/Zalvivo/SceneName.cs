namespace Zalvivo
{
	/// <summary>
	/// The scenes SceneLoader knows by name.
	/// </summary>
	public enum SceneName
	{
		UI,
		AUDIO,
		NODE_MAP,
		GAME
	}
}
