namespace SollaVik
{
	/// <summary>
	/// Marks a class as something the Messenger can carry.
	/// </summary>
	public interface Message
	{
	}
}
