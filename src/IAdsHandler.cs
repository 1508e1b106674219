/// <summary>
/// Told how a shown ad ended.
/// </summary>
public interface IAdsHandler
{
	void OnAdFailed();
	void OnAdSkipped();
	void OnAdFinished();
}
