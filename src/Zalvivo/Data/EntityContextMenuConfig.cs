namespace Zalvivo.Data
{
	/// <summary>
	/// The sizes and rotations the editor's context menu offers for an entity type.
	/// </summary>
	public class EntityContextMenuConfig
	{
		public EntityType sizes;
		public EntityRotation rotations;
	}
}
