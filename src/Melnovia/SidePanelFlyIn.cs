/*
 * Slides this panel in from the right each time it is enabled. It is first placed a root width,
 * times the canvas scale factor, to the right. After a 2 s wait it eases to x 0 over 0.7 s and
 * then bounces 10 scaled units out and back. Any running slide is killed first, so re-enabling
 * restarts it.
 */
using DG.Tweening;
using IdleRocket;
using UnityEngine;
using UnityEngine.UI;

namespace Melnovia
{
    public class SidePanelFlyIn : MonoBehaviour
    {
        RectTransform root;
        RectTransform uiTransform;
        Sequence seq;

        void OnEnable()
        {
            root = transform.root.GetComponent<RectTransform>();
            uiTransform = GetComponent<RectTransform>();
            uiTransform.anchoredPosition = new Vector2(root.rect.width * DpCanvasScaler.CurrentScaleFactor, uiTransform.anchoredPosition.y);

            if (seq != null) seq.Kill();
            seq = DOTween.Sequence();
            seq.PrependInterval(2.0f);
            seq.Append(uiTransform.DOAnchorPos(new Vector2(0, uiTransform.anchoredPosition.y), 0.7f).SetEase(Ease.OutQuad));
            seq.Append(uiTransform.DOAnchorPos(new Vector2(10 * DpCanvasScaler.CurrentScaleFactor, uiTransform.anchoredPosition.y), 0.1f).SetEase(Ease.OutQuad));
            seq.Append(uiTransform.DOAnchorPos(new Vector2(0, uiTransform.anchoredPosition.y), 0.1f).SetEase(Ease.OutQuad));
        }
    }
}
