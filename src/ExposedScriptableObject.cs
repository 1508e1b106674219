/*
 * Abstract, empty ScriptableObject base for asset types to derive from.
 */
using UnityEngine;

public abstract class ExposedScriptableObject : ScriptableObject
{

}
