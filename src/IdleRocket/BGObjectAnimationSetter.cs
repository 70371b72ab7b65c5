/*
 * Moves a background object down the screen when its bound flag becomes true, using a DOTween
 * sequence exposed as RunningSequence so BGObjectAnimationResetter can kill it. The
 * AnimationRunning flag on the shared StructureBGObjectContext blocks a second fall while one is
 * in progress. It is set when a fall starts and cleared when the sequence finishes, when the
 * resetter kills it, or when Reset runs.
 */
using Melnovia;
using DG.Tweening;
using Slash.Unity.DataBind.Core.Presentation;
using Slash.Unity.DataBind.Foundation.Setters;
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket
{
    public class BGObjectAnimationSetter : SingleSetter<bool>
    {
        public float RandomDelayMin = 1f;
        public float RandomDelayMax = 3.5f;

        private ContextHolder holder;
        private StructureBGObjectContext bgObjectContext;

        public float Duration = 20f;

        public Sequence RunningSequence;

        protected override void Start()
        {
            base.Start();
            holder = GetComponent<ContextHolder>();
            // Registers this setter on the context so code holding the context can reach it; until
            // Start runs, bgObjectContext is null and no fall can begin.
            bgObjectContext = (StructureBGObjectContext) holder.Context;
            if (bgObjectContext != null)
            {
                bgObjectContext.AnimationSetter = this;
            }
        }

        /// <summary>
        /// On true, lets the object fall from where BGObjectAnimationResetter put it to a quarter
        /// screen height below the bottom, after a random delay in [RandomDelayMin, RandomDelayMax].
        /// </summary>
        protected override void OnValueChanged(bool newValue)
        {
            if (newValue && bgObjectContext != null && !bgObjectContext.AnimationRunning)
            {
                bgObjectContext.AnimationRunning = true;
                float height = DpCanvasScaler.CurrentScaleFactor*transform.root.GetComponent<RectTransform>().rect.height;
                RunningSequence = DOTween.Sequence();
                RunningSequence.AppendInterval(Random.Range(RandomDelayMin, RandomDelayMax));
                RunningSequence.Append(transform.DOMoveY(-height/4f, Duration).SetEase(Ease.Linear));
                RunningSequence.AppendCallback(() =>
                {
                    // Clearing both here lets the next true value start a new fall.
                    RunningSequence = null;
                    bgObjectContext.AnimationRunning = false;
                });
            }
        }

        public void Reset()
        {
            if ((object)RunningSequence != null)
            {
                RunningSequence.Kill();
                RunningSequence = null;
                bgObjectContext.AnimationRunning = false;
            }
            // Unlike the resetter's start point, Reset parks the object far off screen.
            transform.position = new Vector3(10000,10000);
        }

        public StructureBGObjectContext GetContext()
        {
            return bgObjectContext;
        }
    }
}
