/*
 * Pops a button on click and floats a pooled resource label above it. The bound
 * ResourceListContext, or one passed to SetContext, holds the pending resource entries. OnClick
 * scales the button, then createTextAnim gives a pooled instance a copy of those entries, raises
 * and fades it, returns it to the pool and clears the source context. The pool is looked up lazily
 * from poolHolder's parents by PoolIndex, both when the value changes and on each click.
 */
using UnityEngine;
using UnityEngine.UI;
using Slash.Unity.DataBind.Foundation.Setters;
using DG.Tweening;
using Melnovia;
using Slash.Unity.DataBind.Core.Presentation;
using UnityEngine.Events;
using TMPro;

namespace IdleRocket
{
    public class OnButtonClickedTextAnimationWithTargetRocketStat : SingleSetter<ResourceListContext>
    {
        /// <summary>
        /// Label start position relative to the button, multiplied by the canvas scale factor when
        /// used.
        /// </summary>
        private static Vector3 START_OFFSET = new Vector3(-10, 50, 0);

        public Button Button;
        public float Duration = 0.25f;
        public bool DoAnim = true;

        public GameObject poolHolder;
        public int PoolIndex;

        /// <summary>
        /// Stays null until checkForPool succeeds; while it is null, a click only plays the button
        /// pop.
        /// </summary>
        TextPool pool;

        private ResourceListContext context;
        private GameObject[] sliders;

        private Sequence seq;

        public void SetContext(ResourceListContext context)
        {
            this.context = context;
        }

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Button.onClick.AddListener(OnClick);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Button.onClick.RemoveListener(OnClick);
        }
        
        public void OnClick()
        {
            if (context == null || context.ResourceContexts.Count <= 0)
            {
                return;
            }

            //Make sure the script found it's pool
            checkForPool();

            if(DoAnim)
            {
                // The previous pop is killed without completing, so rapid clicks restart the scale
                // from its current size.
                if(seq != null)
                {
                    seq.Kill(false);
                }

                seq = DOTween.Sequence();

                seq.Append(transform.DOScale(new Vector3(1.1f, 1.1f, 1.1f), 0.1f));
                seq.Append(transform.DOScale(Vector3.one, 0.1f));
            }

            createTextAnim();
        }

        private void createTextAnim()
        {
            if (context == null || context.ResourceContexts.Count == 0) return;

            GameObject container = pool != null ? pool.PopInstance() : null;

            if (container == null)
            {
                return;
            }

            container.GetComponent<ContextHolder>().Context = null;

            // With several pending entries the first one is dropped before copying, while a lone
            // entry is kept. Example: entries A, B, C produce a label showing B and C.
            if (context.ResourceContexts.Count > 1)
            {
                context.ResourceContexts.RemoveAt(0);
            }

            // The label gets its own list copy, independent of the context.Clear() call at the
            // end.
            container.GetComponent<ContextHolder>().Context = new ResourceListContext(context.model, new System.Collections.Generic.List<ResourceContext>(context.ResourceContexts));
            container.transform.localScale = Vector3.one;
            container.transform.position = transform.position + START_OFFSET * DpCanvasScaler.CurrentScaleFactor;

            var seq = DOTween.Sequence();
            // The label rises 70 scaled units over Duration; the fades below are inserted so they
            // end at the same time.
            seq.Append(container.transform.DOMoveY(container.transform.position.y + 70 * DpCanvasScaler.CurrentScaleFactor, Duration).SetEase(Ease.OutQuad));

            // Only grandchildren of the label are reset to white and faded; direct children and
            // deeper descendants are left alone.
            foreach (Transform child in container.transform)
            {
                foreach (Transform child2 in child)
                {
                    TextMeshProUGUI temp = child2.GetComponent<TextMeshProUGUI>();
                    if (temp != null)
                    {
                        temp.color = Color.white;
                        // Inserted at Duration - 0.2, so each fade covers the final 0.2 s; with
                        // the default 0.25 s it starts at 0.05 s.
                        seq.Insert(Duration - 0.2f, temp.DOColor(new Color(1f, 1f, 1f, 0f), 0.2f));
                    }

                    Image image = child2.GetComponent<Image>();

                    if (image != null)
                    {
                        image.color = Color.white;
                        seq.Insert(Duration - 0.2f, image.DOColor(new Color(1f, 1f, 1f, 0f), 0.2f));
                    }
                }
            }

            seq.AppendCallback(() => {
                pool.PushInstance(container);
            });

            context.Clear();
        }

        protected override void OnValueChanged(ResourceListContext newValue)
        {
            checkForPool();
            context = newValue;
        }

        private void checkForPool()
        {
            if (pool == null)
            {
                try
                {
                    // Takes the TextPool at PoolIndex among those on poolHolder and its parents. A
                    // missing holder or an out-of-range index throws, and the catch swallows it,
                    // so pool stays null and the lookup is retried on the next call.
                    pool = poolHolder.GetComponentsInParent<TextPool>()[PoolIndex]; ;
                }
                catch (System.Exception)
                {
                }
            }
        }
    }
}
