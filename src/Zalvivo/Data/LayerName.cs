namespace Zalvivo.Data
{
	/// <summary>
	/// The layers by their numbers in LayerMask.
	/// </summary>
	public enum LayerName
	{
		Default = 0,
		UI = 5,
		Ground = 8,
		Entities = 9,
		Cables = 10,
		Build = 11
	}
}
