/*
 * Abstract, empty MonoBehaviour base for components to derive from.
 */
using UnityEngine;

public abstract class ExposedBehaviour : MonoBehaviour
{

}
