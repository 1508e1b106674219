using SollaVik;
using Zalvivo.Interfaces;

namespace Zalvivo
{
	/// <summary>
	/// A message about one entity.
	/// </summary>
	public interface IEntityMessage : Message
	{
		IGameEntityBehaviour entity { get; }
	}
}
