using UnityEngine;

public class ParticleCleanup : MonoBehaviour
{
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Unity sends this only when the particle system's Stop Action is Callback. The object goes
    /// back to the pool instead of being destroyed.
    /// </summary>
    void OnParticleSystemStopped()
    {
        SimplePool.Despawn(this.gameObject);
    }
}
