using Zalvivo.Managers;

namespace Zalvivo.Events
{
	/// <summary>
	/// A level's message-driven event source: Init when the level loads, Dispose when it unloads.
	/// </summary>
	public interface IMessageTrigger
	{
		void Init(EventManager eventManager, ModuleRefs refs);
		void Dispose();
	}
}
