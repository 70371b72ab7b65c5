/*
 * Provides two scroll handlers for scoop parts, each loading its own tiling sprite and scrolling
 * its UV rectangle vertically, in opposite directions, by the speed passed each fixed step.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket
{
    public class RocketScoopsDownEffectHandler : RocketScrollEffectHandler
	{
		public override string SpriteName
		{
			get
			{
				return "TilingBGs/ScoopsDown";
			}
		}

		protected override void updateUV(RectTransform part, RawImage rawImage, float speed)
		{
			Vector2 imageSize = (part.transform as RectTransform).sizeDelta;
			Rect imageRect = rawImage.uvRect;
			// Unlike the base class, the width stays 1 whatever the part's aspect ratio, so the
			// whole texture is stretched over the part.
			imageRect.width = 1;
			imageRect.height = 1;
			imageRect.x = 0;
			imageRect.y += speed;
			rawImage.uvRect = imageRect;
		}
	}

	public class RocketScoopsUpEffectHandler : RocketScrollEffectHandler
	{
		public override string SpriteName
		{
			get
			{
				return "TilingBGs/ScoopsUp";
			}
		}

		protected override void updateUV(RectTransform part, RawImage rawImage, float speed)
		{
			Vector2 imageSize = (part.transform as RectTransform).sizeDelta;
			Rect imageRect = rawImage.uvRect;
			imageRect.width = 1;
			imageRect.height = 1;
			imageRect.x = 0;
			imageRect.y -= speed;
			rawImage.uvRect = imageRect;
		}
	}
}
