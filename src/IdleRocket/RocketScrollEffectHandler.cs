/*
 * Scrolls each registered part's texture vertically, keeping one speed per state. Registering
 * hides the part's Image and shows a child RawImage holding the sprite named by SpriteName. Each
 * fixed step, the active state's speed grows by Acceleration up to Speed, the other states' speeds
 * shrink by it, and the UVs shift.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket
{
    public class RocketScrollEffectHandler : RocketPartEffectHandler
	{
		private Dictionary<string, float> stateSpeeds = new Dictionary<string, float>();
		private string activeState;
		public float Speed = 0.025f;
		public float Acceleration = 1.1f;

		public virtual string SpriteName
		{
			get
			{
				return string.Empty;
			}
		}

		public override void RegisterPart(RectTransform part, string state)
		{
			base.RegisterPart(part, state);
			part.gameObject.SetActive(true);
			Image img = part.GetComponent<Image>();
			RawImage rawImg = part.GetComponentInChildren<RawImage>(true);
			img.enabled = false;
			rawImg.gameObject.SetActive(true);
			Sprite sprite = Resources.Load<Sprite>(SpriteName);
			rawImg.texture = sprite.texture;

			updateUV(part, rawImg, 0);
		}

		protected virtual void updateUV(RectTransform part, RawImage rawImage, float speed)
		{
			Vector2 imageSize = (part.transform as RectTransform).sizeDelta;
			Rect imageRect = rawImage.uvRect;
			// Width follows the part's aspect, so a 200 by 100 part shows two tiles across.
			imageRect.width = imageSize.x / imageSize.y;
			imageRect.height = 1;
			imageRect.x = 0;
			imageRect.y -= speed;
			rawImage.uvRect = imageRect;
		}

		public override void StateBecomesActive(string state)
		{
			activeState = state;
			float speed = stateSpeeds.ContainsKey(state) ? stateSpeeds[state] : 0f;
			// The seed of Speed/10 is needed because growth is multiplicative: from 0 the speed
			// would stay 0. With the defaults, 0.0025 times 1.1 per step reaches 0.025 in about 25
			// steps.
			stateSpeeds[state] = Math.Max(speed, Speed/10);
		}

		public void FixedUpdate()
		{
			if(activeState != null)
			{
				foreach(KeyValuePair<string, List<RectTransform>> pair in parts)
				{
					string state = pair.Key;
						float speed = stateSpeeds.ContainsKey(state) ? stateSpeeds[state] : 0f;
						if(state.Equals(activeState))
						{
							speed = Math.Min(Speed, speed*Acceleration);
						}
						else
						{
							speed = Math.Max(0f, speed/Acceleration);
						}
						stateSpeeds[state] = speed;
					for(int i = 0; i < pair.Value.Count; ++i)
					{
						RawImage rawImage = pair.Value[i].GetComponentInChildren<RawImage>();
						updateUV(pair.Value[i], rawImage, speed);
					}
				}
			}
		}
	}
}
