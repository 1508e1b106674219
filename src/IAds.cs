/// <summary>
/// Plays an ad of a placement; false when none is shown.
/// </summary>
public interface IAds
{
	bool Play(string placementID);
}
