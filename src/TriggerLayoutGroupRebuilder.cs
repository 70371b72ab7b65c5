/*
 * When a bound bool turns true, forces a layout rebuild of this RectTransform on the next frame. A
 * second rebuild follows while the object is briefly toggled inactive and back. Rebuilds happen
 * for the first two true values and after that only on false-to-true changes; ForceRebuild resets
 * this so the next call always rebuilds.
 */
using Slash.Unity.DataBind.Core.Presentation;
using Slash.Unity.DataBind.Foundation.Setters;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TriggerLayoutGroupRebuilder : SingleSetter<bool>
{
    public Transform LayoutRoot;
    int doneCount = 0;
    bool oldValue;
    protected override void OnValueChanged(bool newValue)
    {
        if (newValue)
        {
            // E.g. true, true, true rebuilds, rebuilds, then skips; a later false followed by true
            // rebuilds again.
            if (doneCount < 2 || oldValue != newValue)
            {
                StartCoroutine(UpdateLayout());
                doneCount++;
            }
        }
        oldValue = newValue;
    }

    public void ForceRebuild()
    {
        doneCount = 0;
        oldValue = false;
        OnValueChanged(true);
    }

    IEnumerator UpdateLayout()
    {
        // Waits one frame, so the rebuild never runs in the same call as the value change.
        yield return 0;
        LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());

        // The toggle only happens if the object is active, and it restores the same state
        // afterwards.
        var activeTemp = gameObject.activeInHierarchy;
        if (activeTemp)
        {
            gameObject.SetActive(!activeTemp);
            LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
            gameObject.SetActive(activeTemp);
        }

    }
}
