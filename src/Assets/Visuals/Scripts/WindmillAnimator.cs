using UnityEngine;
using Zalvivo.Behaviours.Entities;

namespace Assets.Visuals.Scripts
{
    /// <summary>
    /// When a turning on a producer, start spinning windmills. When loaded in.
    /// When changing state of ON/OFF, start/stop rotating based on percentage.
    /// </summary>
    public class WindmillAnimator : MonoBehaviour
    {
        public float maxRotationSpeed; //The rotation per update update, arbitrary numbers.
        public float accelleration;
        public Transform[] rotatables;

        private ProducerBehaviour producer;
        private float currentSpeed;

        private void OnEnable()
        {
            // Reset on enable so a re-enabled windmill spins up from rest.
            currentSpeed = 0;
        }

        private void Update()
        {
            //Get the producer, this does nothing if producer is not found.
            if (producer == null)
                producer = GetComponent<ProducerBehaviour>();
            // Without a ProducerBehaviour on this object nothing turns, and the lookup is retried
            // every frame.
            if (producer == null)
                return;

            // The target is already degrees per frame. For example, max 360 with
            // ProductionPercentage 0.5 at a 0.02 s frame gives 3.6.
            float targetSpeed = producer.Data.On ? maxRotationSpeed * producer.Data.ProductionPercentage * Time.deltaTime : 0;

            //Accellerate
            float deltaSpeed = targetSpeed - currentSpeed;
            // Snaps to the target when it is within one step, so the speed doesn't overshoot and
            // oscillate around it.
            if (Mathf.Abs(deltaSpeed) <= accelleration * Time.deltaTime)
                currentSpeed = targetSpeed;
            else currentSpeed += Mathf.Sign(deltaSpeed) * accelleration * Time.deltaTime;

            //Rotate
            int c = rotatables.Length;
            for (int i = 0; i < c; i++)
            {
                // Turns each part about its local Z axis by currentSpeed degrees this frame.
                rotatables[i].Rotate(new Vector3(0, 0, currentSpeed));

            }
        }
    }
}
