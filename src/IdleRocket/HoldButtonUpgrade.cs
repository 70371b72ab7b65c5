/*
 * Repeats an upgrade while a button is held. OnButtonDown and OnButtonUp set the pressed flag, and
 * Update starts one UpgradeCycle coroutine at a time. As each coroutine starts, Update reads the
 * RocketUpgradeableComponentContext from this object's ContextHolder. The cycle speeds up the
 * longer the hold lasts.
 */
using System.Collections;
using UnityEngine;

namespace IdleRocket
{
	public class HoldButtonUpgrade : MonoBehaviour
    {
        public OnButtonClickedTextAnimationWithTargetRocketStat UpgradeTextAnimator;
        public double UpgradeCycleTime = 0.30000001192092896;
        public double MinCycleTime = 0.10000000149011612;
        public double CyclesUntilMinSpeed = 10.0;
        private bool isPressed;
        private double timePressed;
        private bool coroutineRunning;
        private RocketUpgradeableComponentContext context;

        public void Update()
        {
            if (isPressed && !coroutineRunning)
            {
                context = (GetComponent<Slash.Unity.DataBind.Core.Presentation.ContextHolder>().Context as RocketUpgradeableComponentContext);
                StartCoroutine(UpgradeCycle());
            }
        }

        public void OnButtonDown()
        {
            isPressed = true;
            timePressed = 0.0;
        }

        public void OnButtonUp()
        {
            isPressed = false;
        }

        private IEnumerator UpgradeCycle()
        {
            coroutineRunning = true;
            var cycles = 0;
            while (isPressed)
            {
                // The hold ends itself when the component can no longer be upgraded or the next
                // step is a tier upgrade, so neither case repeats automatically.
                if (!context.CanUpgrade || context.IsTierUpgrade)
                {
                    isPressed = false;
                }
                else
                {
                    // The first pass only plays the text animation; upgrades start from the second
                    // pass.
                    if (cycles > 0)
                    {
                        context.OnUpgrade(false);
                    }
                    if (UpgradeTextAnimator.transform.gameObject.activeInHierarchy)
                    {
                        UpgradeTextAnimator.OnClick();
                    }
                    // The wait shrinks linearly from UpgradeCycleTime to MinCycleTime over
                    // CyclesUntilMinSpeed passes, then stays at the minimum because Lerp clamps.
                    // With defaults, pass 0 waits 0.3s, pass 5 waits 0.2s, and pass 10 and later
                    // wait 0.1s.
                    yield return new WaitForSeconds(Mathf.Lerp((float)UpgradeCycleTime, (float)MinCycleTime, (float)(cycles / CyclesUntilMinSpeed)));
                    cycles++;
                }
            }
            coroutineRunning = false;
            yield break;
        }
    }
}
