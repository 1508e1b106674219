/*
 * Caches the Reporter on the same object in Awake and forwards each OnGUI call to its drawing
 * method.
 */
using UnityEngine;

public class ReporterGUI:MonoBehaviour
{
    Reporter reporter;

    void Awake()
    {
        this.reporter = this.gameObject.GetComponent<Reporter>();
    }

    void OnGUI()
    {
        reporter.OnGUIDraw();
    }

}
