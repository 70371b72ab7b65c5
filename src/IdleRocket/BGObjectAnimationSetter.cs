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
        private StructureBGObjectContext context;

        public Sequence RunningSequence;

        protected override void Start()
        {
            base.Start();
            // This local hides the holder field, which stays unset. The context field used by
            // Reset and GetContext is also never assigned here.
            var holder = GetComponent<ContextHolder>();
            bgObjectContext = (StructureBGObjectContext) holder.Context;
            if (bgObjectContext != null)
            {
                bgObjectContext.AnimationSetter = this;
            }
        }

        public void Reset()
        {
            // The cast to object makes this a plain reference null check on the sequence.
            if ((object)RunningSequence != null)
            {
                RunningSequence.Kill();
                RunningSequence = null;
                context.AnimationRunning = false;
            }
            transform.position = new Vector3(10000,10000);
        }

        public StructureBGObjectContext GetContext()
        {
            return context;
        }
    }
}
