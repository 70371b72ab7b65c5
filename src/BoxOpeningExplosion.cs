/*
 * On every enable, kills any earlier sequence, sets the scale to zero, then after 0.2 seconds
 * grows it to full size over 1.4 seconds.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class BoxOpeningExplosion : MonoBehaviour
{
	private Sequence seq;
	private Image image;

	void Start()
	{

	}

	void Update()
	{

	}

	private void OnEnable()
	{
		if (seq != null)
		{
			seq.Kill();
		}
		seq = DOTween.Sequence();
		transform.localScale = Vector3.zero;
		if (image == null)
		{
			image = GetComponent<Image>();
		}

		seq.Insert(0.2f, transform.DOScale(Vector3.one, 1.4f).SetEase(Ease.OutCirc));
	}
}
