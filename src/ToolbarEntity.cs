/*
 * A label paired with an entity type, serializable so it can be edited in the inspector.
 */
using UnityEngine;
using Zalvivo.Data;

[System.Serializable]
public class ToolbarEntity
{
	public string 		label;
	public EntityType	entityType;

}
