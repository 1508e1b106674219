using UnityEngine;
using Zalvivo;
using Zalvivo.Behaviours.Entities;
using SollaVik;

/// <summary>
/// Turns the particle emission on or off following the on/off state of the producer.
/// </summary>
public class ProducerParticles : MonoBehaviour
{

    public ParticleSystem particles;

    private ProducerBehaviour _producerBehaviour;
    private bool _isOn;

    private void Start()
    {
        // Listeners
        Messenger.AddListener<NLevelLoaded>(OnLoaded);
        // Emission is switched off before unloading, so smoke doesn't keep emitting during
        // teardown.
        Messenger.AddListener<NLevelBeforeUnloading>(OnUnloading);
        Messenger.AddListener<NProductionChanged>(OnChangedProduction);

        // Get reference to the producer, this behaviour is attached to. Is the parent of the EmitterHolder.
        _producerBehaviour = transform.parent.GetComponent<ProducerBehaviour>();
    }

    private void OnDestroy()
    {
        Messenger.RemoveListener<NLevelLoaded>(OnLoaded);
        Messenger.RemoveListener<NLevelBeforeUnloading>(OnUnloading);
        Messenger.RemoveListener<NProductionChanged>(OnChangedProduction);
    }

    private void OnLoaded(NLevelLoaded msg)
    {
        // Applies the producer's state once on load rather than only on later production changes.
        checkProducerState();
    }

    private void OnUnloading(NLevelBeforeUnloading msg)
    {
        particles.enableEmission = false;
    }

    private void OnChangedProduction(NProductionChanged msg)
    {
        // Production messages arrive for every producer, so only the parent's own are handled.
        if (msg.entity != _producerBehaviour)
            return;

        checkProducerState();
    }

    private void checkProducerState()
    {
        // Requires the parent to carry a ProducerBehaviour; otherwise this throws.
        _isOn = _producerBehaviour.Data.On;
        if (_isOn)
        {
            particles.enableEmission = true;
        }
        else
        {
            particles.enableEmission = false;
        }

    }
}
