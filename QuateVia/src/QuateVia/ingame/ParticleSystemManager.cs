using UnityEngine;

namespace QuateVia.ingame
{
    /// <summary>
    /// Sets the simulation speed of every particle system of the scene at once, so the effects
    /// follow a game's slow motion (the hurdling race's bullet time).
    /// </summary>
    public class ParticleSystemManager : MonoBehaviour
    {
        private static ParticleSystemManager instance;
        private float simulationSpeed = 1f;

        /// <summary>The scene's manager, created when the scene has none.</summary>
        public static ParticleSystemManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<ParticleSystemManager>();
                    if (instance == null)
                    {
                        instance = new GameObject("ParticleSystemManager").AddComponent<ParticleSystemManager>();
                    }
                }
                return instance;
            }
        }

        /// <summary>Gives every particle system the speed (1 is normal); nothing is done when it is unchanged.</summary>
        public void SetSimulationSpeed(float speed)
        {
            if (Mathf.Approximately(speed, simulationSpeed))
            {
                return;
            }
            simulationSpeed = speed;
            foreach (ParticleSystem particles in FindObjectsOfType<ParticleSystem>())
            {
                ParticleSystem.MainModule main = particles.main;
                main.simulationSpeed = speed;
            }
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}
