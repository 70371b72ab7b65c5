/*
 * Spins a wheel to a bound item index. When the int changes to anything other than -1, a coroutine
 * rotates this transform along a randomly chosen curve for 3 to 5 seconds, so that it lands within
 * that item's 45-degree slice. It then posts reward feedback to the wheel context and refreshes
 * premium currency and inventory through the game context. isLocked ignores values for 0.1 s after
 * each enable, isSpinning stops overlapping spins, and Update hides the button holder during a
 * spin.
 */
using Slash.Unity.DataBind.Core.Presentation;
using Slash.Unity.DataBind.Foundation.Setters;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace IdleRocket
{
    public class WheelOfFortuneSetter : SingleSetter<int>
    {
        public List<AnimationCurve> animationCurves;
        public Transform ButtonHolder;
        public Transform Highlight;
        public ContextHolder gameContextHolder;
        public ContextHolder wheelContextHolder;

        private int itemNumber;
        private float anglePerItem;
        private bool isSpinning;
        private bool isLocked = true;
        private int randomTime;
        private IdleRocketGameContext gameContext;

        void Start()
        {
            base.Start();
            isSpinning = false;
            // With 45 degrees per item, the wheel has eight slices.
            anglePerItem = 45;
            gameContext = gameContextHolder.Context as IdleRocketGameContext;

        }

        private void OnEnable()
        {
            isLocked = true;
            Highlight.gameObject.SetActive(false);
            // Any value arriving within 0.1 s of enabling, including during the enable itself, is
            // ignored because isLocked is still true.
            StartCoroutine(Unlock());
            base.OnEnable();
            transform.eulerAngles = Vector3.zero;
            if (gameContext == null)
                gameContext = gameContextHolder.Context as IdleRocketGameContext;
        }
        protected override void OnDisable()
        {
            base.OnDisable();
            // Clearing the flag keeps a spin that was cut off by disabling from blocking later
            // spins.
            isSpinning = false;
        }

        private IEnumerator Unlock()
        {
            yield return new WaitForSeconds(0.1f);
            isLocked = false;
        }

        protected override void OnValueChanged(int newValue)
        {
            Highlight.gameObject.SetActive(false);
            if (!isSpinning && newValue != -1 && !isLocked)
            {
                transform.eulerAngles = Vector3.zero;
                itemNumber = newValue;
                // The offset stays within about ±20.45 degrees, just inside half a slice (22.5),
                // so the wheel stays on the chosen item.
                var randomRotation = Random.Range(-anglePerItem / 2.2f, anglePerItem / 2.2f);
                // Two full turns plus the item's slice: item 3 with offset 5 gives 720 + 90 + 5 =
                // 815 degrees.
                float maxAngle = 4 * 180 + (itemNumber - 1) * anglePerItem + randomRotation;
                StartCoroutine(SpinTheWheel(Random.Range(3f,5f), maxAngle, randomRotation));
            }
        }

        private IEnumerator SpinTheWheel(float time, float maxAngle, float randomOffset)
        {
            isSpinning = true;
            var timer = 0f;
            var startAngle = -anglePerItem / 2;
            // Subtracting the -22.5 start adds half a slice, so 815 becomes 837.5.
            maxAngle = maxAngle - startAngle;
            var animationCurveNumber = Random.Range(0, animationCurves.Count);

            while (timer < time)
            {
                // The angle is maxAngle scaled by the curve at the elapsed fraction; after the
                // loop the wheel is set to exactly maxAngle.
                var angle = maxAngle * animationCurves[animationCurveNumber].Evaluate(timer / time);
                transform.eulerAngles = new Vector3(0, 0, angle);
                timer += Time.deltaTime;
                yield return 0;
            }

            WheelOfFortuneContext temp = wheelContextHolder.Context as WheelOfFortuneContext;
            ItemFeedbackTarget target;

            // The reward kind comes from the first random result's chance at index Roll: XP goes
            // to crew, Premium to premium, and anything else to inventory.
            if (temp.Transaction.RandomResults[0].Chances[temp.Roll].Type.Equals("XP"))
                target = ItemFeedbackTarget.Crew;
            else if (temp.Transaction.RandomResults[0].Chances[temp.Roll].Type.Equals("Premium"))
                target = ItemFeedbackTarget.Premium;
            else
                target = ItemFeedbackTarget.Inventory;


            var icon = Definitions.GetResourceDefinition(temp.Transaction.RandomResults[0].Chances[temp.Roll].Type).Icon;

            temp.Feedback = new ItemShopItemFeedbackContext(false, icon, "", target, false, 0);
            temp.Feedback = null;

            Highlight.gameObject.SetActive(true);

            transform.eulerAngles = new Vector3(0, 0, maxAngle);

            // The highlight is turned by the same random offset the wheel received.
            Highlight.transform.eulerAngles = new Vector3(0, 0, randomOffset);
            isSpinning = false;
            gameContext.UpdatePremium();
            gameContext.ItemShop.RebuildInventory();
        }

        public void Update()
        {
            ButtonHolder.gameObject.SetActive(!isSpinning);
        }
    }
}
