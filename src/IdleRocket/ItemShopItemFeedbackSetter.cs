/*
 * Plays a fly-to-target feedback animation whenever the bound ItemShopItemFeedbackContext changes.
 * Start resolves the TextPool, falling back to a scene object named ItemFeedbackPool.
 * OnValueChanged then pops a pooled instance and hands it the new context through its
 * ContextHolder. It builds one DOTween sequence that pops the instance up at the button, may
 * scatter it, pauses, moves it to the transform chosen by the context's Target, shrinks it and
 * pushes it back into the pool. If no pool was found, every value is ignored.
 */
using Melnovia;
using Slash.Unity.DataBind.Foundation.Setters;
using UnityEngine;
using DG.Tweening;
using Slash.Unity.DataBind.Core.Presentation;
using System;
using Slash.Unity.DataBind.Core.Data;

namespace IdleRocket
{
    public class ItemShopItemFeedbackSetter : SingleSetter<ItemShopItemFeedbackContext>
    {
        public TextPool Pool;

        public Transform ButtonTransform;
        public Transform TopBarTransform;
        public Transform ShopInventoryTransform;
        public Transform InventoryTransform;
        public Transform MoneyTransform;
        public Transform ScienceTransform;
        public Transform PremiumTransform;
        public Transform CrewTransform;
        /// <summary>
        /// Indexed 0, 1 and 2 by the Component1, Component2 and Component3 targets, so the array
        /// must hold at least three entries for those targets.
        /// </summary>
        public Transform[] Components = new Transform[3];

        /// <summary>
        /// Half-width of the random scatter box, in canvas units before
        /// DpCanvasScaler.CurrentScaleFactor is applied.
        /// </summary>
        public float Spread = 75f;

        protected override void Start()
        {
            base.Start();

            // An inspector-assigned pool is kept; the scene lookup runs only when none is set, and
            // if it finds nothing Pool stays null.
            if (Pool == null)
            {
                var poolParent = GameObject.Find("ItemFeedbackPool");

                if (poolParent == null)
                {
                    return;
                }

                Pool = poolParent.GetComponent<TextPool>();
            }
        }

        protected override void OnValueChanged(ItemShopItemFeedbackContext newValue)
        {
            if (newValue == null)
            {
                return;
            }

            if (Pool == null)
            {
                return;
            }

            // When PopInstance yields no instance, this value is dropped without any animation.
            GameObject container = Pool.PopInstance();

            if (container == null)
            {
                return;
            }

            var context = container.GetComponent<ContextHolder>();
            context.Context = newValue;

            var transform = container.transform;
            var seq = DOTween.Sequence();
            
            if (ButtonTransform == null)
            {
                transform.transform.position = this.transform.position;
            }
            else
            {
                transform.transform.position = ButtonTransform.position;
            }

            transform.localScale = Vector3.zero;
            seq.Append(transform.DOScale(Vector3.one * 1.5f, UnityEngine.Random.Range(0.1f, 0.3f)));

            // The scatter runs only when more than one instance is active, so a lone feedback
            // stays at the button while simultaneous ones fan out. It is inserted at time 0, so
            // the 0.25 s move overlaps the first scale-up. With Spread 75 the offset is up to 75
            // either way on x and y, times the scale factor.
            if (Pool.GetActiveInstancesCount() > 1)
            {
                seq.Insert(0, transform.DOMove(transform.transform.position + new Vector3(UnityEngine.Random.Range(-Spread, Spread), UnityEngine.Random.Range(-Spread, Spread), 0.25f) * DpCanvasScaler.CurrentScaleFactor, 0.25f));
            }

            seq.Append(transform.DOScale(Vector3.one, UnityEngine.Random.Range(0.1f, 0.3f)));

            // Timeline so far is a 0.1–0.3 s scale-up, a 0.1–0.3 s scale-down and this 0.5 s hold,
            // so the flight below starts between 0.7 and 1.1 s.
            seq.AppendInterval(0.5f);

            // A target with no matching case appends no move, and the instance stays in place
            // until the shrink and the pool callback.
            switch (newValue.Target)
            {
                case ItemFeedbackTarget.TopBar:
                    seq.Append(transform.DOMove(TopBarTransform.position, 1f));
                    break;
                case ItemFeedbackTarget.ShopInventory:
                    seq.Append(transform.DOMove(ShopInventoryTransform.position, 1f));
                    break;
                case ItemFeedbackTarget.Inventory:
                    seq.Append(transform.DOMove(InventoryTransform.position, 1f));
                    break;
                case ItemFeedbackTarget.Money:
                    seq.Append(transform.DOMove(MoneyTransform.position, 1f));
                    break;
                case ItemFeedbackTarget.Science:
                    seq.Append(transform.DOMove(ScienceTransform.position, 1f));
                    break;
                case ItemFeedbackTarget.Premium:
                    seq.Append(transform.DOMove(PremiumTransform.position, 1f));
                    break;
                case ItemFeedbackTarget.Crew:
                    seq.Append(transform.DOMove(CrewTransform.position, 1f));
                    break;
                case ItemFeedbackTarget.Component1:
                    seq.Append(transform.DOMove(Components[0].position, 1f));
                    break;
                case ItemFeedbackTarget.Component2:
                    seq.Append(transform.DOMove(Components[1].position, 1f));
                    break;
                case ItemFeedbackTarget.Component3:
                    seq.Append(transform.DOMove(Components[2].position, 1f));
                    break;
                default:
                    break;
            }

            // Inserted at an absolute 1.5 s, so the shrink overlaps the flight. With both scale
            // steps at 0.2 s, the flight runs from 0.9 to 1.9 s and the object shrinks to zero
            // during 1.5–1.8 s.
            seq.Insert(1.5f, transform.DOScale(Vector3.zero, 0.3f));

            // The callback sits after the last appended step, so the instance returns to the pool
            // only when the whole sequence has finished.
            seq.AppendCallback(() => {
                Pool.PushInstance(container);
            });
        }
    }
}
