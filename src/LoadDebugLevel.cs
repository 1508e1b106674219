/*
 * Declares an empty MonoBehaviour with no fields or behavior.
 */
using UnityEngine;

using SollaVik;

using Zalvivo;
using Zalvivo.UI;

using ZendaTra;

public class LoadDebugLevel : MonoBehaviour
{
}
