/*
 * Waits out the assigned particle system's duration, then destroys this whole game object; without
 * one assigned, nothing is destroyed.
 */
using System.Collections;
using UnityEngine;

public class ParticleKiller : MonoBehaviour
{

    public ParticleSystem particles;

    private IEnumerator Start()
    {
        if (particles != null)
        {
            yield return new WaitForSeconds(particles.duration);

            Destroy(gameObject);
        }
        else
            D.Warn("No particle component on " + gameObject.name + ".");
    }
}
