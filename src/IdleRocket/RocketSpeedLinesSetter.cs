/*
 * Shows layered speed-line backgrounds whose visibility depends on the bound speed. Awake creates
 * one RawImage per SPEED_BUCKETS entry under Target, each with the speed texture at its own UV
 * offset and alpha. Each frame, every layer scrolls at its bucket's rate and is zoomed by its
 * bucket's scale. A layer whose speed band holds the current speed is shown and fades in; one
 * outside its band fades out and is then deactivated. An active money or science boost tints the
 * lines green and raises their target alpha.
 */
using System;
using Melnovia;
using Slash.Unity.DataBind.Foundation.Setters;
using UnityEngine;
using UnityEngine.UI;

namespace IdleRocket
{
    public class RocketSpeedLinesSetter : ComponentSingleSetter<RectTransform, double>
	{
		private const int BG_COUNT = 1;
		private const float ALPHA_FADE = 0.2f;
		private const float SPEED_FACTOR = 0.3f;

		public static readonly double[] SPEED_BUCKETS = { 0.05, 0.35, 0.75 };
		public static readonly float[] SPEEDS = { 1.2f, 1.3f, 1.4f, 1.5f, 1.6f, 1.7f };
		public static readonly float[] SCALES = { 1.0f, 1.1f, 1.15f, 1.2f, 1.25f, 1.3f };

		private static Color BOOST_COLOR = new Color(0f, 1f, 0.2509804f);

		public bool IsForeground;
		public GameObject BackgroundPrefab;
		private RawImage[] SpeedBGs;

		private double currentSpeed;

		private float getBucketAlpha(int bucket)
		{
			// Bucket 0 gives 0.15 and bucket 2 gives 0.23.
			return 0.15f + 0.04f * bucket;
		}

		protected override void Awake()
		{
			base.Awake();
			var bucketCount = SPEED_BUCKETS.Length;
			SpeedBGs = new RawImage[bucketCount];
			for(int i = 0; i < bucketCount; i++)
			{
				int bucket = i;
				GameObject speed = GameObject.Instantiate<GameObject>(BackgroundPrefab, Target);
				speed.SetActive(false);
				RawImage rawImage = speed.GetComponent<RawImage>();
				Sprite sprite = Resources.Load<Sprite>("TilingBGs/Speed");
				rawImage.texture = sprite.texture;
				var imageRect = rawImage.uvRect;
				// Layers start at offsets 0, 0.15 and 0.3, and the foreground copy is shifted by a
				// further 0.45.
				var offset = 0.15f*i + (IsForeground ? 0.45f : 0f);
				imageRect.y = offset;
				imageRect.x = offset;
				rawImage.uvRect = imageRect;
				rawImage.color = new Color(1, 1, 1, getBucketAlpha(bucket));
				SpeedBGs[i] = rawImage;
			}
		}

		protected override void OnValueChanged(double newValue)
		{
			currentSpeed = newValue;
		}

		private void setupImageForSpeed(RawImage img, int index)
		{

			var bucket = index;
			// A band runs from the bucket's own threshold (exclusive) to the threshold two buckets
			// up, so bands overlap and the last two have no upper limit. At speed 0.5, buckets 0
			// and 1 are shown and bucket 2 is not.
			bool speedInBucket = currentSpeed > SPEED_BUCKETS[bucket] &&
				(SPEED_BUCKETS.Length <= bucket+2 || currentSpeed <= SPEED_BUCKETS[bucket+2]);
			var imageRect = img.uvRect;

			// With BG_COUNT 1 the modulo is 0, so this adds 0.075 for the foreground and 0
			// otherwise; bucket 0 in the background scrolls 1.2*0.3 = 0.36 per second.
			float speedFactorCombined = (index % BG_COUNT + (IsForeground ? 1 : 0))*SPEED_FACTOR*0.25f;
			var factor = SPEEDS[bucket]*(SPEED_FACTOR+speedFactorCombined)*Time.deltaTime;
			imageRect.y += factor;

			var scale = SCALES[bucket];

			var speedScale = 1.0f/scale;
			// Shrinking the UV rect zooms in: scale 1.1 shows 1/1.1 of the texture height, and the
			// width matches the rect's aspect so the lines keep their proportions.
			imageRect.height = 1f/scale;

			var imageRatio = ((float) img.texture.width/(float) img.texture.height);
			var screenRatio = ((float) img.rectTransform.rect.width/img.rectTransform.rect.height);
			imageRect.width = screenRatio/imageRatio*speedScale;

			img.uvRect = imageRect;

			if (speedInBucket)
			{

				bool wasActive = img.gameObject.activeSelf;
				img.gameObject.SetActive(true);
				var boostActive = MelnoviaMain.Instance.DataManager.GetItemAmount("MoneyBoostEffect", 0, 0) > 0 || MelnoviaMain.Instance.DataManager.GetItemAmount("ScienceBoostEffect", 0, 0) > 0;
				Color color = new Color(1, 1, 1, img.color.a);
				var targetAlpha = getBucketAlpha(bucket);
				if (boostActive)
				{
					color = new Color(BOOST_COLOR.r, BOOST_COLOR.g, BOOST_COLOR.b, img.color.a);
					targetAlpha += 0.25f;
				}

				// A layer that was hidden starts fully transparent and then fades in at ALPHA_FADE
				// per second, reaching 0.15 after 0.75 seconds.
				if (!wasActive)
				{
					color.a = 0f;
				}
				else if (color.a < targetAlpha)
				{
					color.a = Math.Min(color.a + ALPHA_FADE*UnityEngine.Time.deltaTime, targetAlpha);
				}
				img.color = color;
			}
			else if (img.gameObject.activeSelf)
			{
				// Once fully faded, or on a negative speed, the layer is deactivated instead of
				// being faded further.
				if (img.color.a <= 0 || currentSpeed < 0)
				{
					img.gameObject.SetActive(false);
					return;
				}
				Color color = new Color(img.color.r, img.color.g, img.color.b, Math.Max(img.color.a - ALPHA_FADE*UnityEngine.Time.deltaTime, 0f));
				img.color = color;
			}
		}

		public void Update()
		{
			for(int i = 0; i < SpeedBGs.Length; i++)
			{
				RawImage img = SpeedBGs[i];
				setupImageForSpeed(img, i);
			}
		}
	}
}
