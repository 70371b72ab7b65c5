using UnityEngine.UI;

namespace IdleRocket
{
	/// <summary>
	/// An Image whose preferred size is its sprite's native size times layoutScaleFactor.
	/// </summary>
	public class AspectImage : Image
	{
		public float layoutScaleFactor { get; private set; } = 1f;

		public void SetScaleFactor(float f)
		{
			layoutScaleFactor = f;
		}

		public override float preferredWidth
		{
			get
			{
				return base.preferredWidth * layoutScaleFactor;
			}
		}

		public override float preferredHeight
		{
			get
			{
				return base.preferredHeight * layoutScaleFactor;
			}
		}
	}
}
