/*
 * Plain data pairing a KeyCode with info text, an entity type and a status.
 */
using UnityEngine;

namespace Zalvivo.Data
{
	public class Key
	{
		public string info;
		public KeyCode code;
		public EntityType entityType;
		public GenericStatus mode;
	}
}
