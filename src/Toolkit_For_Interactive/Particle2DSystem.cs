/*
 * Plays every ParticleSystem on this object and beneath it, inactive ones included.
 */
using UnityEngine;

public class Particle2DSystem : MonoBehaviour
{
    public void Play()
    {
        foreach (ParticleSystem particle in GetComponentsInChildren<ParticleSystem>(true))
        {
            particle.Play();
        }
    }
}
