namespace Hyper.ABTest
{
	/// <summary>
	/// HTTP status codes as the backend's StatusCode field gives them.
	/// </summary>
	public static class HTTPStatusCode
	{
		public const int OK = 200;
	}
}
