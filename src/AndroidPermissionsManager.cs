/*
 * Component that keeps private static callbacks for a granted and a denied write permission.
 */
using UnityEngine;
using System;
using UnityEngine.UI;


public class AndroidPermissionsManager : MonoBehaviour
{

    static Action GotWritePermission;
    static Action DeniedWritePermission;

}
