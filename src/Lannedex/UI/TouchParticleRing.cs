/*
 * Each frame, the component reads pointer input into a ten-slot position table and bitmasks, then
 * emits particles at those positions through the base class's AddParticle. When touch is
 * unsupported, the left mouse button fills slot 0 instead. Press and release edges come from
 * comparing this frame's mask with the last one, and a new press gets an extra particle. A static
 * counter shared by all instances decides whether input is read at all.
 */
using UnityEngine;

namespace Lannedex.UI
{
	[RequireComponent (typeof (RectTransform))]
	[RequireComponent (typeof (CanvasRenderer))]
	public class TouchParticleRing : uGuiParticleBase
	{
		public Color dragColor = new Color32 (150, 200, 255, 255);
		public Color moveColor = new Color32 (50, 150, 255, 255);

		public float emissionSpan = 0.01f;
		public float lifeTime = 0.5f;

		float emission = 0;

		Vector2[] pointingPos = new Vector2[10];
		int pointingBit;
		int pointingTrgBit;
		int pointingNtrgBit;
		int pointingMoveBit;

		/// <summary>
		/// Input is read only while this is zero or more, so calls to EffectDisable and
		/// EffectEnable must pair up. If it drops below zero, every held pointer turns into a
		/// release edge on the next frame.
		/// </summary>
		static int TouchEnableCount = 0;

		void CreateTouchParticle(float px, float py, int n) {
			Rect rect = GetPixelAdjustedRect ();
			// Scales screen pixels to the rect's size. For example, a 1080-wide rect on a
			// 2160-wide screen gives scalex 0.5. This matches the bottom-left pivot set in Start.
			float scalex = rect.width / Screen.width;
			float scaley = rect.height / Screen.height;

			Vector2 pos = new Vector2 (scalex * px, scaley * py);

			if (n >= 1)
				AddParticle (lifeTime, 0f, pos, Vector2.zero, 0, 0, moveColor, 0, Vector2.zero, 0, 150, Color.clear, 0);

			// n is 2 only on the frame a pointer is first pressed, which adds a second,
			// shorter-lived particle.
			if (n >= 2)
				AddParticle (lifeTime * 0.5f, 0f, pos, Vector3.zero, 0, 300, Color.clear, 0, Vector3.zero, 0, 0, dragColor, 0);
		}

		public static void EffectDisable() {
			TouchEnableCount--;
		}
		public static void EffectEnable() {
			TouchEnableCount++;
		}

		protected override void Start() {
			RectTransform rect = (RectTransform)this.transform;

			rect.pivot = new Vector2 (0, 0);
			base.Start ();
		}

		protected override void Update() {
			int pointing = 0;
			pointingMoveBit = 0;

			if (TouchEnableCount >= 0) {
				if (Input.touchSupported) {
					for (int i = 0; i < Input.touchCount; i++) {
						// Finger ids of 10 or more are skipped because they have no slot in
						// pointingPos.
						if (Input.touches [i].fingerId < pointingPos.Length) {
							int no = Input.touches [i].fingerId;
							pointing |= 1 << (no & 31);

							if (pointingPos [no] != Input.touches [i].position) {
								pointingMoveBit |= 1 << (no & 31);
								pointingPos [no] = Input.touches [i].position;
							}
						}
					}
				} else {
					if (Input.GetMouseButton (0)) {
						pointing = 1;

						if (pointingPos [0].x != Input.mousePosition.x || pointingPos [0].y != Input.mousePosition.y) {
							pointingMoveBit |= 1;
							pointingPos [0].x = Input.mousePosition.x;
							pointingPos [0].y = Input.mousePosition.y;
						}
					}
				}
			}

			// If the previous mask was 0b01 and the current one is 0b10, then pointingTrgBit is
			// 0b10 (pressed) and pointingNtrgBit is 0b01 (released).
			pointingTrgBit = pointing & ~pointingBit;
			pointingNtrgBit = ~pointing & pointingBit;
			pointingBit = pointing;

			// Particles are emitted while some pointer is down or was just released.
			if ((pointingBit | pointingNtrgBit) != 0) {
				emission -= Time.deltaTime;
				if (emission <= 0) {
					// Adding the span instead of resetting keeps the average rate, but a frame
					// still fires at most one burst.
					emission += emissionSpan;
					for (int i = 0; i < pointingPos.Length; i++) {
						if (((pointingBit | pointingNtrgBit) & (1 << i)) != 0) {
							// Released pointers emit once more at their last stored position.
							CreateTouchParticle (pointingPos [i].x, pointingPos [i].y, (pointingTrgBit & (1 << i)) != 0 ? 2 : 1);
						}
					}
				}
			}
			base.Update ();
		}
	}
}
