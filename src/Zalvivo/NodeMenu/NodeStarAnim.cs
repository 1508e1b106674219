/*
 * Flies stars from a point to gates. AnimateStars queues one StarAnim per star and gives each a
 * negative start time so they launch one after another. Update advances each flight, places the
 * star along animCurve, and when a flight ends runs the star's impact, adds a star to its gate and
 * returns the animation to the pool. onGateOpen fires with the flight whose star fills a gate,
 * which NodeMapCameraFollow uses to focus the camera.
 */
using SollaVik;
using UnityEngine;
using UnityEngine.Events;

namespace Zalvivo.NodeMenu {
    [System.Serializable]
    public class AnimEvent : UnityEvent<StarAnim> { }

    public class StarAnim {
        public Vector3 fromPos;
        public Vector3 toPos;
        public float time;
        public GameObject star;
        public NodeMapStar starBehaviour;
        public NodeGateBehaviour target;
    }

    [RequireComponent(typeof(NodeMapPools))]
    public class NodeStarAnim : MonoBehaviour {
        /// <summary>
        /// Flights run from time 0 to 1 by dt/speed, so with speed 1 each flight takes about one
        /// second whatever its length.
        /// </summary>
        [SerializeField, Tooltip("Seconds per world unit")] private float speed = 1f;
        [SerializeField] private float delay = 0.3f;
        [SerializeField] private AnimationCurve animCurve;
        [SerializeField] AnimEvent onGateOpen;

        private ObjectPool<StarAnim> animations;
        private NodeMapPools pools;
        private float lastAnimAdded;
        private float lastOffset;

        private void Awake()
        {
            animations = new ObjectPool<StarAnim>(3);
            // Returning an animation to the pool hides its star object.
            animations.OnDespawned = (anim) => {
                anim.star.SetActive(false);
            };
            pools = this.GetComponent<NodeMapPools>();
        }

        private void Update()
        {
            var dt = Time.deltaTime;
            var num = animations.Actives.Count;

            // Walking backwards keeps the remaining indexes valid if Despawn removes the entry
            // from Actives.
            for (int i = num - 1; i >= 0; i--)
            {
                var anim = animations.Actives[i];
                if (anim.time >= 1f)
                {
                    if (anim.starBehaviour != null)
                        anim.starBehaviour.OnAnimDone();
                    anim.target.AddStar();
                    animations.Despawn(anim);
                    continue;
                }

                anim.time += dt / speed;
                var t = animCurve.Evaluate(anim.time);
                anim.star.transform.position = Vector3.Lerp(anim.fromPos, anim.toPos, t);
            }
        }

        public void AnimateStars(Vector3 fromPos, NodeGateBehaviour[] targets, int num)
        {
            int numAdded = 0;
            for (int i = 0; i < num; i++)
            {
                numAdded++;
                
                var t = targets[i];
                var anim = AnimateStar(fromPos, t);
                
                // numAdded counts the stars sent toward the gate's requirement since the last
                // fill. If a gate holds 8 of 10, the second star sent makes 8 + 2 reach 10, so
                // that flight is reported and the counter resets.
                if (t.GetNumStars() + numAdded >= t.GetRequiredStars())
                {
                    numAdded = 0;
                    onGateOpen.Invoke(anim);
                }
            }
        }

        private StarAnim AnimateStar(Vector3 fromPos, NodeGateBehaviour target)
        {
            var elapsed = Time.time - lastAnimAdded;
            if (elapsed > delay)
                lastOffset = 0;
            
            // With delay 0.3 and three calls in one frame, the start times are 0, -0.3 and -0.6. A
            // call made more than 0.3 seconds after the previous one starts at 0 and clears the
            // offset.
            var actualElapsed = Mathf.Clamp(elapsed, 0, delay);
            var time = delay - actualElapsed;

            StarAnim anim = null;
            animations.Spawn(ref anim);
            anim.star = pools.SpawnStarAnim(transform);
            anim.starBehaviour = anim.star.GetComponent<NodeMapStar>();
            anim.fromPos = fromPos;
            anim.toPos = target.transform.position;
            anim.target = target;
            anim.time = -(time + lastOffset);

            lastAnimAdded = Time.time;
            lastOffset += time;

            return anim;
        }
    }
}
