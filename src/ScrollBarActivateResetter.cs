/*
 * Resets the target scroll rect to horizontal centre and top each time this object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollBarActivateResetter : MonoBehaviour
{
    public ScrollRect TargetScrollrect;

    void OnEnable()
    {
        TargetScrollrect.normalizedPosition = new Vector2(0.5f, 1f);
    }
}
