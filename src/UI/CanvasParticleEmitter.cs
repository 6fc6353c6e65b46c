using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Particle emitter for the UI canvas: while emitting it spawns copies of a particle object under
/// itself at a steady rate; each rises with a constant velocity and is removed when its
/// lifetime ends.
/// </summary>
public class CanvasParticleEmitter : MonoBehaviour
{
    public GameObject particlePrefab;

    public float particlesPerSecond = 10f;

    /// <summary>
    /// Seconds a particle lives.
    /// </summary>
    public float lifetime = 1f;

    /// <summary>
    /// Canvas units per second.
    /// </summary>
    public Vector2 velocity = new Vector2(0f, 100f);

    /// <summary>
    /// Particles start at a random horizontal offset up to this far from the emitter.
    /// </summary>
    public float spread = 20f;

    private class Particle
    {
        public Transform transform;
        public float age;
    }

    private List<Particle> particles = new List<Particle>();
    private bool emitting;

    /// <summary>
    /// Fraction of a particle owed by the time already emitted.
    /// </summary>
    private float pending;

    /// <summary>
    /// Clears the live particles and starts emitting.
    /// </summary>
    public void RestartEmitter()
    {
        Clear();
        pending = 0f;
        emitting = true;
    }

    /// <summary>
    /// Stops emitting; the live particles finish their lives.
    /// </summary>
    public void PauseEmitter()
    {
        emitting = false;
    }

    /// <summary>
    /// Stops emitting and removes the live particles at once.
    /// </summary>
    public void StopEmitter()
    {
        emitting = false;
        Clear();
    }

    void Update()
    {
        float dt = Time.deltaTime;

        if (emitting)
        {
            pending += particlesPerSecond * dt;
            while (pending >= 1f)
            {
                pending -= 1f;
                Emit();
            }
        }

        for (int i = particles.Count - 1; i >= 0; i--)
        {
            Particle p = particles[i];
            p.age += dt;
            if (p.age >= lifetime)
            {
                Destroy(p.transform.gameObject);
                particles.RemoveAt(i);
            }
            else
            {
                p.transform.localPosition += new Vector3(velocity.x * dt, velocity.y * dt, 0f);
            }
        }
    }

    private void Emit()
    {
        GameObject go = Instantiate(particlePrefab, transform, false);
        go.transform.localPosition = new Vector3(Random.Range(-spread, spread), 0f, 0f);
        go.SetActive(true);
        particles.Add(new Particle { transform = go.transform, age = 0f });
    }

    private void Clear()
    {
        for (int i = 0; i < particles.Count; i++)
        {
            Destroy(particles[i].transform.gameObject);
        }
        particles.Clear();
    }
}
