/*
 * Makes a floating object wobble and its two thrust sprites flicker, one fixed step at a time.
 * Each value keeps a slowly drifting random target and an offset that eases toward it, so the
 * motion stays smooth.
 */
using UnityEngine;

namespace IdleRocket
{
    public class BonusFloating : MonoBehaviour
    {
        public RectTransform FloatingTransform;
        public RectTransform LeftThrustTransform;
        public RectTransform RightThrustTransform;

        private float xTarget;
        private float xFactor;
        private float yTarget;
        private float yFactor;

        private float thrustTarget;
        private float thrustFactor;

        public float OffsetChangeFactor = 0.3f;
        public float TargetChangeFactor = 0.01f;

        public float MaxXDistance = 10f;
        public float MaxYDistance = 30f;
        public float ThrustSize = 2f;

        public float ThrustOffsetChangeFactor = 0.1f;
        public float ThrustTargetChangeFactor = 0.2f;

        public void FixedUpdate()
        {
            // The range is shifted by -xTarget, so the draw is u - xTarget with u in
            // [-MaxXDistance, MaxXDistance] and the update becomes xTarget*(1-2f) + u*f, which
            // pulls the target toward zero. With xTarget 5, f 0.01 and a draw of -3, the result is
            // 4.95 - 0.03 = 4.92.
            xTarget = xTarget * (1 - TargetChangeFactor) + UnityEngine.Random.Range(- MaxXDistance - xTarget, MaxXDistance - xTarget) * TargetChangeFactor;
            xFactor = xFactor * (1 - OffsetChangeFactor) + xTarget * OffsetChangeFactor;

            yTarget = yTarget * (1 - TargetChangeFactor) + UnityEngine.Random.Range(-MaxYDistance - yTarget, MaxYDistance - yTarget) * TargetChangeFactor;
            yFactor = yFactor * (1 - OffsetChangeFactor) + yTarget * OffsetChangeFactor;


            // The same shifted range makes thrustTarget settle near half of a value in [0.5, 1.5],
            // so thrustFactor averages about 0.5.
            thrustTarget = thrustTarget * (1 - ThrustTargetChangeFactor) + UnityEngine.Random.Range(0.5f - thrustTarget, 1.5f - thrustTarget) * ThrustTargetChangeFactor;
            thrustFactor = thrustFactor * (1 - ThrustOffsetChangeFactor) + thrustTarget * ThrustOffsetChangeFactor;

            FloatingTransform.localPosition = new Vector3(xFactor, yFactor);
            var thrustScale = new Vector3(thrustFactor * ThrustSize, thrustFactor * ThrustSize);
            RightThrustTransform.localScale = thrustScale;
            LeftThrustTransform.localScale = thrustScale;
        }
    }
}
