using UnityEngine;
using UnityEngine.EventSystems;


namespace Melnovia {
	/// <summary>
	/// A UI Scaler for resolution independent UIs
	/// </summary>
	[ExecuteInEditMode]
	[RequireComponent(typeof(Canvas))]
	[AddComponentMenu("Layout/DP Canvas Scaler")]
	public class DpCanvasScaler : UIBehaviour {
		/// <summary>
		/// If a sprite has this 'Pixels Per Unit' setting, then one pixel in the sprite will cover one unit in the UI.
		/// </summary>
		[Tooltip("If a sprite has this 'Pixels Per Unit' setting, then one pixel in the sprite will cover one unit in the UI.")]
		[SerializeField]
		protected float m_ReferencePixelsPerUnit = 100;
		public float referencePixelsPerUnit { get { return m_ReferencePixelsPerUnit; } set { m_ReferencePixelsPerUnit = value; } }

		/// <summary>
		/// The DPI to assume if the screen DPI is not known.
		/// </summary>
		[Tooltip("The DPI to assume if the screen DPI is not known.")]
		[SerializeField]
		protected float m_FallbackScreenDPI = 96;
		public float fallbackScreenDPI { get { return m_FallbackScreenDPI; } set { m_FallbackScreenDPI = value; } }

		/// <summary>
		/// The pixels per inch to use for sprites that have a 'Pixels Per Unit' setting that matches the 'Reference Pixels Per Unit' setting.
		/// </summary>
		[Tooltip("The pixels per inch to use for sprites that have a 'Pixels Per Unit' setting that matches the 'Reference Pixels Per Unit' setting.")]
		[SerializeField]
		protected float m_DefaultSpriteDPI = 96;
		public float defaultSpriteDPI { get { return m_DefaultSpriteDPI; } set { m_DefaultSpriteDPI = value; } }

		/// <summary>
		/// The amount of pixels per unit to use for dynamically created bitmaps in the UI, such as Text.
		/// </summary>
		[Tooltip("The amount of pixels per unit to use for dynamically created bitmaps in the UI, such as Text.")]
		[SerializeField]
		protected float m_DynamicPixelsPerUnit = 1;
		public float dynamicPixelsPerUnit { get { return m_DynamicPixelsPerUnit; } set { m_DynamicPixelsPerUnit = value; } }

		/// <summary>
		/// Physical scaling is reduced for devices whose largest side (in inch) is below this size.
		/// </summary>
		[Tooltip("Phyisical scaling will stop for devices below this physical size (smallest side in inch).")]
		[SerializeField]
		protected float m_MinRequiredSize = 3.5f;
		public float minRequiredSize { get { return m_MinRequiredSize; } set { m_MinRequiredSize = value; } }

		/// <summary>
		/// Minimum width and height in pixels the scaled UI has to fit into.
		/// </summary>
		[Tooltip("Phyisical scaling will stop for devices below this physical size (smallest side in inch).")]
		[SerializeField]
		protected Vector2 m_minWidthHeight = new Vector2(800, 480);
		public Vector2 minWidthHeight { get { return m_minWidthHeight; } set { m_minWidthHeight = value; } }

		[System.NonSerialized]
		private float m_PrevScaleFactor = -1;
		[System.NonSerialized]
		private float m_PrevReferencePixelsPerUnit = 100;
		
		/// <summary>
		/// Stores the last computed factor for other components. With several scalers, the last one
		/// to run wins.
		/// </summary>
		public static float CurrentScaleFactor = 1.0f;
		const float kLogBase = 2;
		private Canvas m_Canvas;

		public UnityEngine.UI.Slider ScalingSlider;
		private float currentUIScaling = 1f;

		protected DpCanvasScaler() {
		}

		protected override void Awake() {
			// In the editor the stored user scaling is cleared, so each play session starts at 1.
			if (Application.isEditor) {
				if (PlayerPrefs.HasKey("UIScaling")) {
						PlayerPrefs.DeleteKey("UIScaling");
				}
			}

			if (ScalingSlider) {
				// The slider allows up to 2x, less when the screen cannot fit minWidthHeight. A
				// 1200-pixel-wide screen gives 1200/800 = 1.5.
				float maxScale = 2;
				if (Screen.width < minWidthHeight.x * maxScale) {
					maxScale = (float)Screen.width/minWidthHeight.x;
				}
				if (Screen.height < minWidthHeight.y * maxScale) {
					maxScale = (float)Screen.height/minWidthHeight.y;
				}
				ScalingSlider.maxValue = maxScale;

				if (PlayerPrefs.HasKey("UIScaling")) {
					currentUIScaling = PlayerPrefs.GetFloat("UIScaling");
					ScalingSlider.value = currentUIScaling;
				} else {
					ScalingSlider.value = 1f;
				}
			}
		}
		protected override void OnEnable() {
			base.OnEnable();
			m_Canvas = GetComponent<Canvas>();
			Handle();
		}

		/// <summary>
		/// Resets the canvas to neutral values so that it does not keep the DPI scale.
		/// </summary>
		protected override void OnDisable() {
			SetScaleFactor(1);
			SetReferencePixelsPerUnit(100);
			base.OnDisable();
		}

		protected virtual void Update() {
			if (Application.isEditor) {
				if (Input.GetKeyDown(KeyCode.Plus) || Input.GetKeyDown(KeyCode.KeypadPlus)) {
					// Editor-only keys change the fallback DPI in steps of 30 to try out
					// densities.
					m_FallbackScreenDPI += 30;
					Debug.Log("ScreenDPI " + m_FallbackScreenDPI);
				} else if (Input.GetKeyDown(KeyCode.Minus) || Input.GetKeyDown(KeyCode.KeypadMinus)) {
					m_FallbackScreenDPI -= 30;
					Debug.Log("ScreenDPI " + m_FallbackScreenDPI);
				}
			}

			Handle();
		}

		/// <summary>
		/// Handle scale mode behavior.
		/// </summary>
		protected virtual void Handle() {
			// Only a root canvas is scaled. Nested canvases inherit the scale.
			if (m_Canvas == null || !m_Canvas.isRootCanvas)
				return;

			HandleConstantPhysicalSize();
		}

		/// <summary>
		/// Handle World Canvas Scaling.
		/// </summary>
		protected virtual void HandleWorldCanvas() {
			SetScaleFactor(m_DynamicPixelsPerUnit);
			SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit);
		}

		/// <summary>
		/// Returns the screen diagonal in inches, for example 1920x1080 at 96 DPI is about 22.9
		/// inches.
		/// </summary>
		float screenInch(float dpi) {
			float resX_pow = Screen.width * Screen.width;
			float resY_pow = Screen.height * Screen.height;
			float winchMS = resX_pow + resY_pow;
			winchMS = Mathf.Sqrt(winchMS);
			float winch = winchMS / dpi;
			return winch;
		}

		float maxScreenSide(float dpi) {
			float resMax = System.Math.Max(Screen.width, Screen.height);
			return resMax / dpi;
		}

		/// <summary>
		/// Handle Constant Physical Size scaling
		/// </summary>
		protected virtual void HandleConstantPhysicalSize() {	  
			float dpi = Screen.dpi;
			float currentDpi = (dpi == 0 ? m_FallbackScreenDPI : dpi);

			float inch = screenInch(currentDpi);
			float tDPI = m_FallbackScreenDPI;
			float currentExpectedDPI = tDPI;
			// Screens over 8 inches expect 80 DPI and screens over 6 inches expect 120 DPI.
			// Smaller screens use the fallback DPI.
			if (inch > 8) {
				currentExpectedDPI = 80;
			}else if (inch > 6) {
				currentExpectedDPI = 120;
			}
			

			float applyDpi = maxScreenSide(currentDpi);
			
			float factor = currentDpi / currentExpectedDPI;
			// When the largest side is under minRequiredSize inches, the factor is reduced in
			// proportion, for example 3 inches gives 3/3.5.
			if (applyDpi < m_MinRequiredSize) {
				factor = factor * (applyDpi / m_MinRequiredSize);
			}

			factor = factor * currentUIScaling;

			// The width clamp runs before the height clamp, so the tighter of the two limits wins.
			if (Screen.width < minWidthHeight.x * factor) {
				factor = (float)Screen.width/minWidthHeight.x;
			}

			if (Screen.height < minWidthHeight.y * factor) {
				factor = (float)Screen.height/minWidthHeight.y;
			}

			CurrentScaleFactor = factor;

			SetScaleFactor(factor);
			// The value depends only on the settings, not on the measured DPI.
			SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit * tDPI / m_DefaultSpriteDPI);
		}
		
		/// <summary>
		/// Sets the scale factor on the canvas.
		/// </summary>
		protected void SetScaleFactor(float scaleFactor) {
			// Unchanged values are skipped, so the canvas is not dirtied every frame.
			if (scaleFactor == m_PrevScaleFactor)
				return;

			if (m_Canvas.renderMode != RenderMode.WorldSpace) {
				m_Canvas.scaleFactor = scaleFactor;
			} else {
				transform.localScale = new Vector3(scaleFactor, scaleFactor, 1.0f);
			}

			m_PrevScaleFactor = scaleFactor;
		}

		/// <summary>
		/// Sets the reference pixels per unit on the canvas.
		/// </summary>
		protected void SetReferencePixelsPerUnit(float referencePixelsPerUnit) {
			if (referencePixelsPerUnit == m_PrevReferencePixelsPerUnit) {
				return;
			}

			m_Canvas.referencePixelsPerUnit = referencePixelsPerUnit;
			m_PrevReferencePixelsPerUnit = referencePixelsPerUnit;
		}

		/// <summary>
		/// Saves the slider value. The new value takes effect on the next Update.
		/// </summary>
		public void ApplyUIScaling() {
			currentUIScaling = ScalingSlider.value;
			PlayerPrefs.SetFloat("UIScaling", currentUIScaling);
		}
	}
}
