/*
 * Base for timed rocket animations built as DOTween sequences. PlayAnim stores the calling setter,
 * asks the subclass for a sequence, appends StopAnim so the sequence ends itself, jumps to
 * startTime and plays it. Each frame, Update finds the structure context through a ContextHolder
 * three levels up and sets the sequence's time scale to that context's speed multiplier.
 */
using DG.Tweening;
using Slash.Unity.DataBind.Core.Presentation;
using UnityEngine;

namespace IdleRocket {
  public abstract class RocketAnimationBase : MonoBehaviour, PlayableAnim {
    public float Duration = 1f;
    public Ease AnimEase = Ease.Linear;
    public float Delay;

    protected RocketAnimationSetter animationSetter;
    private Sequence animSequence;
    private ContextHolder contextHolder;
    private StructureContext structure;

    protected abstract Sequence playAnim();

    // PlayableAnim impl
    public virtual void StopAnim() {
      if (animSequence != null) {
        // Kill(true) completes the sequence before killing it, so its tweens land on their end
        // values.
        animSequence.Kill(true);
        animSequence = null;
      }
    }

    public void PlayAnim(RocketAnimationSetter animation, float startTime) {
      animationSetter = animation;
      animSequence = playAnim();
      animSequence.AppendCallback(StopAnim);
      // For example, startTime 0.5 on a one-second tween with no Delay starts it at its midpoint.
      animSequence.Goto(startTime);
      animSequence.Play();
    }

    // MonoBehaviour impl
    private void Update() {
      if (contextHolder == null) {
        contextHolder = transform.parent.parent.parent.GetComponent<ContextHolder>();
      }
      if (contextHolder.Context != structure) {
        structure = contextHolder.Context as StructureContext;
      }
      if (animSequence != null) {
        animSequence.timeScale = structure.CurrentSpeedMultiplier;
      }
    }
  } // class
} // namespace
