/*
 * Shows an achievement popup from a shared TextPool each time the bound AchievementFeedbackContext
 * changes to a non-null value. The pooled instance gets the context and its parent game context,
 * is placed 70 units below its anchor, and scales up from zero over 0.7 seconds. It stays for 10
 * seconds, is then moved far off screen, and is pushed back into the pool.
 */
using Melnovia;
using DG.Tweening;
using Slash.Unity.DataBind.Core.Presentation;
using Slash.Unity.DataBind.Foundation.Setters;
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket
{
    public class AchievementFeedbackSetter : SingleSetter<AchievementFeedbackContext>
    {
        public TextPool Pool;

        protected override void Start()
        {
            base.Start();
            // Falls back to a scene object named ItemFeedbackPool; if that is missing too, Pool
            // stays null and every later value change is ignored.
            if(Pool == null)
            {
                var poolObject = GameObject.Find("ItemFeedbackPool");
                if(poolObject == null)
                {
                    return;
                }
                Pool = poolObject.GetComponent<TextPool>();
            }
        }

        protected override void OnValueChanged(AchievementFeedbackContext newValue)
        {
            if(newValue == null)
            {
                return;
            }
            if(Pool == null)
            {
                return;
            }
            GameObject container = Pool.PopInstance();
            if(container == null)
            {
                return;
            }
            container.GetComponent<ContextHolder>().Context = newValue;
            container.GetComponent<AchievementFeedbackInteraction>().GameContext = newValue.GetParentContext();
            Transform containerTransform = container.transform;
            containerTransform.GetComponent<RectTransform>().anchoredPosition = new Vector2(0,-70);
            // Keeps the world x and y that the anchored move produced and only zeroes z.
            containerTransform.transform.position = new Vector3(containerTransform.position.x, containerTransform.position.y, 0);
            containerTransform.transform.localScale = Vector3.zero;
            Sequence seq = DOTween.Sequence();
            seq.Append(containerTransform.DOScale(Vector3.one*1f, 0.7f).SetEase(Ease.OutBack));
            seq.AppendInterval(10f);
            // Parks the popup at the same off-screen spot that
            // AchievementFeedbackInteraction.Close uses, so it is hidden before going back to the
            // pool.
            seq.AppendCallback(() => containerTransform.transform.position = new Vector3(10000, 10000, 0));
            seq.AppendCallback(() =>
            {
                Pool.PushInstance(container);
            });
        }
    }
}
