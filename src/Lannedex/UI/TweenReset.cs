/*
 * Returns this object to the state it had at Awake, which records the local transform as the
 * destination. At capture, and at par 0, the current state becomes the start. Target flags pick
 * which of position, scale, local rotation and child graphic colours are blended.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Lannedex;

namespace Lannedex.UI {

[AddComponentMenu("Lannedex/UI/Tween/Tween Reset")]
public class TweenReset : Tween
{
	[Flags]
	public enum Target : int
	{
		position = 0x01,
		scale = 0x02,
		rotation = 0x04,
		color = 0x08,
	}

	[Serializable]
	public class Param
	{
		public Vector3 position = Vector3.zero;
		public Vector3 scale = Vector3.one;
		public Quaternion rotation = Quaternion.identity;
	}

	[SerializeField, EnumFlags]
	public Target target;

	RectTransform rtrans;
	/// <summary>
	/// Keyed by every Graphic found under this object at Awake, the object itself included;
	/// graphics added later are not tracked.
	/// </summary>
	Dictionary<Graphic, Color> toColor;
	Dictionary<Graphic, Color> fromColor;

	Param from = new Param();
	Param to = new Param();

	/// <summary>
	/// Position is 2D anchored position for RectTransforms, dropping z; rotation is local, as it is
	/// written back.
	/// </summary>
	void ScanParam(ref Param pm)
	{
		if (rtrans != null) {
			pm.position = rtrans.anchoredPosition;
			pm.scale = rtrans.localScale;
			pm.rotation = rtrans.localRotation;
		} else {
			pm.position = transform.localPosition;
			pm.scale = transform.localScale;
			pm.rotation = transform.localRotation;
		}
	}

	void Awake()
	{
		rtrans = transform as RectTransform;
		ScanParam(ref to);

		// The colour map is built only when the color flag is already set at Awake. CaptureFrom
		// and OnSetValue walk toColor, so they rely on this having run with the flag set.
		if ((target & Target.color) != 0) {
			toColor = new Dictionary<Graphic, Color>();
			var grlist = GetComponentsInChildren<Graphic>();

			foreach (var grphc in grlist) {
				toColor[grphc] = grphc.color;
			}
		}
	}

	protected override void CaptureFrom()
	{
		ScanParam(ref from);

		if ((target & Target.color) != 0) {
			if (fromColor == null) {
				fromColor = new Dictionary<Graphic, Color>();
			}
			// Start colours are taken for the same graphics recorded at Awake, overwriting the
			// earlier entries in the reused map.
			foreach (var grphc in toColor) {
				fromColor[grphc.Key] = grphc.Key.color;
			}
		}
	}

	protected override void OnSetValue(float par)
	{
		// At par 0 it re-reads the start instead of moving, so a replay resets from wherever the
		// object has since been moved to.
		if (par == 0.0f) {
			CaptureFrom();
		} else {
			if (rtrans != null) {
				if ((target & Target.position) != 0) {
					rtrans.anchoredPosition = from.position * (1.0f - par) + to.position * par;
				}

				if ((target & Target.scale) != 0) {
					rtrans.localScale = from.scale * (1.0f - par) + to.scale * par;
				}

				if ((target & Target.rotation) != 0) {
					rtrans.localRotation = Quaternion.Lerp(from.rotation, to.rotation, par);
				}
			} else {
				if ((target & Target.position) != 0) {
					transform.localPosition = from.position * (1.0f - par) + to.position * par;
				}

				if ((target & Target.scale) != 0) {
					transform.localScale = from.scale * (1.0f - par) + to.scale * par;
				}

				if ((target & Target.rotation) != 0) {
					transform.localRotation = Quaternion.Lerp(from.rotation, to.rotation, par);
				}
			}

			if ((target & Target.color) != 0) {
				foreach (var grphc in toColor) {
					grphc.Key.color = Color.Lerp(fromColor[grphc.Key], grphc.Value, par);
				}
			}
		}
	}
}

}
