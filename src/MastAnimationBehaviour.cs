using Zalvivo;
using Zalvivo.Behaviours.Entities;
using SollaVik;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Script for the animation / visuals of mast.
/// Sending notification that the mast animation is complete, and showing overload / break down particles for the cable.
/// </summary>
[RequireComponent(typeof(Animator))]
public class MastAnimationBehaviour : MonoBehaviour
{

    #region Public

    ////////////////////////////////////////////////////////////////////////
    // PUBLIC MEMBERS. APPEAR IN INSPECTOR.
    ////////////////////////////////////////////////////////////////////////

    public GameObject mesh;                                 // Public reference to mesh to be replaced.
    public GameObject overloadParticlePrefab;               // Particle prefab can be overwritten.
    public Transform overloadPoint;                         // Point to spawn the particle

    #endregion

    #region Private

    ////////////////////////////////////////////////////////////////////////
    // PRIVATE MEMBERS. DONT SHOW UP IN INSPECTOR
    ////////////////////////////////////////////////////////////////////////

    // Animation / visual effects
    private AnimatorStateInfo _animStateInfo;
    private Animator _anim;

    // Reference to cable (if mast represents cable)
    private CableBehaviour _thisCable;                      // Needed for checking which entity should play break down / overloaded. 

    // Overload particle
    private ParticleSystem _localParticleSystem;            // Reference to spawned particle.
    #endregion

    /// <summary>
    /// Getting the animator in OnEnable because we will need to reset the current animation after it has been played once.
    /// </summary>
    private void OnEnable()
    {
        _anim = GetComponent<Animator>();
        // The state is read once here so the coroutine's first check sees the state at enable
        // time. The loop then refreshes it every frame.
        _animStateInfo = _anim.GetCurrentAnimatorStateInfo(0);
        StartCoroutine(WaitForAnimationComplete()); // Notifies when the visuals has been built up (opened curtain) and new model is ready for use.
    }

    private void Start()
    {
        Messenger.AddListener<NOverloadedEntity>(OnOverloaded);
        Messenger.AddListener<NBreakDownEntity>(OnBreakdown);
        Messenger.AddListener<NEntityConnected>(OnConnected);
        Messenger.AddListener<NLevelBeforeUnloading>(OnUnload);
        Messenger.AddListener<NRemovedEntity>(OnRemoved);
    }

    private void OnDestroy()
    {
        Messenger.RemoveListener<NOverloadedEntity>(OnOverloaded);
        Messenger.RemoveListener<NBreakDownEntity>(OnBreakdown);
        Messenger.RemoveListener<NEntityConnected>(OnConnected);
        Messenger.RemoveListener<NLevelBeforeUnloading>(OnUnload);
        Messenger.RemoveListener<NRemovedEntity>(OnRemoved);
    }

    /// <summary>
    /// Wait for the visual to load in, dispatch event when loaded.
    /// </summary>
    /// <returns>Delay before notifying.</returns>
    private IEnumerator WaitForAnimationComplete()
    {
        // Polls once per frame until the current state on layer 0 carries this tag. If no state
        // ever has the tag, the completion message is never sent.
        while (!_animStateInfo.IsTag("AnimationComplete"))
        {
            _animStateInfo = _anim.GetCurrentAnimatorStateInfo(0);
            yield return null;
        }

        var mastAnimationComplete = new NMastAnimationComplete();
        // The cable is looked up only once the animation has finished. Until then the breakdown
        // and overload handlers compare against an unassigned field. A mast without a
        // CableBehaviour sends a null cable.
        _thisCable = GetComponent<CableBehaviour>();
        mastAnimationComplete.cable = _thisCable;

        Messenger.Dispatch(mastAnimationComplete);
    }

    /// <summary>
    /// Spawn a continuously emitting particle when this cable breaks down.
    /// </summary>
    private void OnBreakdown(NBreakDownEntity msg)
    {
        // The null check keeps one continuous particle system per cable, so repeated breakdowns
        // don't stack spawns.
        if (msg.entity == _thisCable && _localParticleSystem == null)
        {
            var particle = Instantiate(overloadParticlePrefab, overloadPoint.position, Quaternion.identity); // Spawn an overload sprite
            _localParticleSystem = particle.GetComponent<ParticleSystem>();
            _localParticleSystem.enableEmission = true;
        }

    }

    /// <summary>
    /// Emit a burst of particles when this cable is overloaded.
    /// </summary>
    private void OnOverloaded(NOverloadedEntity msg)
    {
        if (msg.entity == _thisCable)
        {
            var particle = Instantiate(overloadParticlePrefab, overloadPoint.position, Quaternion.identity); // Spawn an overload sprite
            var p = particle.GetComponent<ParticleSystem>();
            // Emits a single burst of 30, then the object is removed after one duration.
            p.Emit(30);

            // This runs on the helper rather than on this component, so cleanup still happens if
            // this mast is disabled or destroyed first.
            CoroutineHelper.instance.StartCoroutine(autodestructParticle(p, p.duration));
        }
    }

    private void OnConnected(NEntityConnected msg)
    {
        if (_localParticleSystem != null && msg.entity == _thisCable)
        {
            _localParticleSystem.enableEmission = false;

            // Emission stops first, so live particles fade out over one duration before the object
            // is destroyed.
            CoroutineHelper.instance.StartCoroutine(autodestructParticle(_localParticleSystem.duration));
        }
    }

    private void OnRemoved(NRemovedEntity msg)
    {
        if (_localParticleSystem != null && msg.entity == _thisCable)
        {
            _localParticleSystem.enableEmission = false;

            CoroutineHelper.instance.StartCoroutine(autodestructParticle(_localParticleSystem.duration));
        }
    }

    private void OnUnload(NLevelBeforeUnloading msg)
    {
        if (_localParticleSystem != null)
        {
            // The field isn't cleared here, but Unity's null check reports a destroyed object as
            // null afterwards.
            Destroy(_localParticleSystem.gameObject);
        }
    }

    IEnumerator autodestructParticle(ParticleSystem p, float delay)
    {
        yield return new WaitForSeconds(delay);

        Destroy(p.gameObject);
    }

    IEnumerator autodestructParticle(float delay)
    {
        yield return new WaitForSeconds(delay);

        if (_localParticleSystem != null)
        {
            Destroy(_localParticleSystem.gameObject);
        }

        // Cleared after the destroy, so a later breakdown can spawn a fresh system.
        _localParticleSystem = null;
    }
}
