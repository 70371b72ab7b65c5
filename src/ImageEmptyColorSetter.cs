/*
 * Colors this object's Image EmptyColor when the bound string is null and NormalColor otherwise.
 * Only null counts as empty: any non-null string, however short, gets NormalColor.
 */
using Slash.Unity.DataBind.Foundation.Setters;
using UnityEngine;
using UnityEngine.UI;

public class ImageEmptyColorSetter : SingleSetter<string>
{
    public Color NormalColor;
    public Color EmptyColor;
    private Image image;

    public void Awake()
    {
        base.Awake();
        image = GetComponent<Image>();
    }

    protected override void OnValueChanged(string newValue)
    {
        image.color = newValue == null ? EmptyColor : NormalColor;
    }
}
