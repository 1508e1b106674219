/*
 * Plain data tracking a repair on an entity: its duration, remaining time and progress.
 */
using Zalvivo.Interfaces;

namespace Zalvivo.Data 
{
	public class RepairJob 
	{
		public IGameEntityBehaviour entity;
		public float duration;
		public float remainingTime;
		public float progress;
	}
}
