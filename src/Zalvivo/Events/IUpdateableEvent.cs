namespace Zalvivo.Events
{
	/// <summary>
	/// An event that EventManager ticks every frame with the game time step while it is active.
	/// </summary>
	public interface IUpdateableEvent
	{
		void Update(float deltaTime);
	}
}
