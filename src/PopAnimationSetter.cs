/*
 * Plays a quick pop whenever the bound bool changes to true, scaling the target to 1.2 and back
 * over 0.4 s; false values do nothing. ObjectToAnimate defaults to this object.
 */
using Slash.Unity.DataBind.Foundation.Setters;
using UnityEngine;
using DG.Tweening;

public class PopAnimationSetter : SingleSetter<bool>
{
    public GameObject ObjectToAnimate;

    public void Awake()
    {
        base.Awake();

        if(ObjectToAnimate == null)
        {
            ObjectToAnimate = transform.gameObject;

        }
    }

    protected override void OnValueChanged(bool newValue)
    {
        if (newValue == true)
        {
            var seq = DOTween.Sequence();
            seq.Append(ObjectToAnimate.transform.DOScale(new Vector3(1.2f, 1.2f, 1.2f), 0.2f));
            seq.Append(ObjectToAnimate.transform.DOScale(Vector3.one, 0.2f));
        }
        
    }
}
