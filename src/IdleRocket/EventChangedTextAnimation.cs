/*
 * Shows a floating text for each new EventContext. It takes an instance from a TextPool, binds the
 * context to it and places it at startingPosition. It then fades the text in, moves it along local
 * Y and fades every descendant text and image out, returning the instance to the pool when the
 * sequence ends. EventTextCanvasSetter supplies the pool at Start, so values that arrive earlier
 * are dropped by the null check. A null instance from the pool also drops the event.
 */
using Melnovia;
using DG.Tweening;
using Slash.Unity.DataBind.Foundation.Setters;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket
{
	public class EventChangedTextAnimation : SingleSetter<EventContext>
    {
        public float Duration = 0.7f;
        public float yMovement = -2f;
        public TextPool Pool;
        public Transform startingPosition;

        private Transform rootTransform;

        protected override void Awake()
        {
            base.Awake();
            DpCanvasScaler scaler = transform.GetComponentInParent<DpCanvasScaler>();
            rootTransform = scaler != null ? scaler.transform : null;
        }

        protected override void OnValueChanged(EventContext content)
        {
            if (Pool == null)
            {
                return;
            }
            GameObject textObject = Pool.PopInstance();
            if (textObject == null)
            {
                return;
            }
            textObject.GetComponent<Slash.Unity.DataBind.Core.Presentation.ContextHolder>().Context = content;
            textObject.transform.localScale = Vector3.one;
            textObject.transform.position = startingPosition.position;

            var sequence = DOTween.Sequence();
            
            var textMeshProUGUI = textObject.GetComponentInChildren<TextMeshProUGUI>();
            if (textMeshProUGUI != null)
            {
                textMeshProUGUI.color = new Color(textMeshProUGUI.color.r, textMeshProUGUI.color.g, textMeshProUGUI.color.b, 0);
                sequence.Append(textMeshProUGUI.DOFade(1, .2f).SetEase(Ease.OutExpo));
            }
            else
            {
                Debug.Log("Text component not found on " + textObject.name);
            }

            // Appended after the 0.2s fade-in, so with defaults the move runs 0.2–0.9s. The
            // fade-outs are inserted at Duration - 0.3 from the sequence start (0.4s) and end at
            // 0.7s. The pool callback fires after both, at 0.9s.
            sequence.Append(textObject.transform.DOLocalMoveY(yMovement, Duration).SetEase(Ease.InCubic));
            SetAnimations(sequence, textObject.transform);
            sequence.AppendCallback(() =>
            {
                Pool.PushInstance(textObject);
            });
        }

        private void SetAnimations(Sequence seq, Transform current)
        {
            foreach (Transform child in current)
            {	
                var text = child.GetComponent<TextMeshProUGUI>();
                if (text != null)
                {
                    text.color = Color.white;
                    // Only descendants of the pooled object are faded, not the object itself. Each
                    // is reset to opaque white first, so a reused instance starts visible.
                    seq.Insert(Duration - 0.3f, text.DOColor(new Color(1, 1, 1, 0), 0.3f));
                }
                var img = child.GetComponent<Image>();
                if (img != null)
                {
                    img.color = Color.white;
                    seq.Insert(Duration - 0.3f, img.DOColor(new Color(1, 1, 1, 0), 0.3f));
                }
                SetAnimations(seq, child);
            }
        }
    }

    public class EventTextCanvasSetter : MonoBehaviour 
    {
        public GameObject poolHolder;
        public int PoolIndex;

        /// <summary>
        /// Picks the PoolIndex-th TextPool component on poolHolder, so the order of those
        /// components matters; an index out of range throws.
        /// </summary>
        void Start()
        {
            GetComponent<EventChangedTextAnimation>().Pool = poolHolder.GetComponents<Melnovia.TextPool>()[PoolIndex];
        }
    }
}
