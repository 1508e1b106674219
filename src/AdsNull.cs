/// <summary>
/// IAds that ignores its handler and reports every placement unready, never playing.
/// </summary>
public class AdsNull : IAds {
	public AdsNull(IAdsHandler handler) {}

	public bool IsReady(string placementID) { return false; }
	public bool Play(string placementID) { return false; }
}
