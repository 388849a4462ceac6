/*
 * Builds tween components on a GameObject from a list of parsed JSON-style entries, adding one
 * component per usable entry. Each entry's "tween" name picks the component type and decides which
 * of "from" and "to" it reads. The fields every tween shares are then set from the same entry.
 * Entries are skipped without adding anything if they are not string-keyed dictionaries, if they
 * lack "tween", or if they name an unknown kind; a null list adds nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Lannedex;
using Lannedex.Util;

namespace Lannedex.UI {

public class TweenDeserialize
{
	public static void Deserialize(GameObject gobj, List<object> tweenObjs)
	{
		for (int i = 0; tweenObjs != null && i < tweenObjs.Count; ++i) {
			Dictionary<string, object> dic = tweenObjs[i] as Dictionary<string, object>;
			
			if (dic == null || !dic.ContainsKey("tween")) {
				continue;
			}

			Tween tween = null;

			// The names must match exactly, including case, so "Position" falls through every case
			// and leaves tween null.
			switch (dic["tween"].ToString()) {
			case "position":
				{
					TweenPosition tpos = gobj.AddComponent<TweenPosition>();
					tpos.from = JsonPath.getVector3(dic, "from", Vector3.zero);
					tpos.to = JsonPath.getVector3(dic, "to", Vector3.zero);
					tween = tpos;
				}
				break;
			
			case "positionTo":
				{
					TweenPositionTo tpos = gobj.AddComponent<TweenPositionTo>();
					tpos.to = JsonPath.getVector3(dic, "to", Vector3.zero);
					tween = tpos;
				}
				break;

			case "rotation":
				{
					TweenRotation trot = gobj.AddComponent<TweenRotation>();
					trot.from = JsonPath.getVector3(dic, "from", Vector3.zero);
					trot.to = JsonPath.getVector3(dic, "to", Vector3.zero);
					trot.quaternionLerp = JsonPath.getBool(dic, "quaternionLerp", false);
					tween = trot;
				}
				break;

			case "rotationTo":
				{
					TweenRotationTo trot = gobj.AddComponent<TweenRotationTo>();
					trot.to = JsonPath.getVector3(dic, "to", Vector3.zero);
					trot.quaternionLerp = JsonPath.getBool(dic, "quaternionLerp", false);
					tween = trot;
				}
				break;

			case "scale":
				{
					TweenScale tscale = gobj.AddComponent<TweenScale>();
					// Scale kinds default a missing endpoint to one, not zero, so an entry that
					// gives only "to" scales from unit size.
					tscale.from = JsonPath.getVector3(dic, "from", Vector3.one);
					tscale.to = JsonPath.getVector3(dic, "to", Vector3.one);
					tween = tscale;
				}
				break;

			case "scaleTo":
				{
					TweenScaleTo tscale = gobj.AddComponent<TweenScaleTo>();
					tscale.to = JsonPath.getVector3(dic, "to", Vector3.one);
					tween = tscale;
				}
				break;

			case "alpha":
				{
					TweenAlpha talpha = gobj.AddComponent<TweenAlpha>();
					talpha.from = JsonPath.getFloat(dic, "from", 1.0f);
					talpha.to = JsonPath.getFloat(dic, "to", 1.0f);
					tween = talpha;
				}
				break;

			case "color":
				{
					TweenColor tcolor = gobj.AddComponent<TweenColor>();
					if (dic.ContainsKey("from")) {
						// Colours are HTML colour strings parsed by ColorUtility, for example
						// "#FF0000" for red; a missing key leaves the component's own value.
						ColorUtility.TryParseHtmlString(dic["from"].ToString(), out tcolor.from);
					}

					if (dic.ContainsKey("to")) {
						ColorUtility.TryParseHtmlString(dic["to"].ToString(), out tcolor.to);
					}
					tween = tcolor;
				}
				break;

			case "colorTo":
				{
					TweenColorTo tcolor = gobj.AddComponent<TweenColorTo>();

					if (dic.ContainsKey("to")) {
						ColorUtility.TryParseHtmlString(dic["to"].ToString(), out tcolor.to);
					}
					tween = tcolor;
				}
				break;
			}
			
			if (tween != null) {
				// The shared defaults are no label, playing enabled, duration 1 and delay 0, and
				// the delay is read from the "delay" key.
				tween.label = JsonPath.getString(dic, "label", string.Empty);
				tween.enabled = JsonPath.getBool(dic, "play", true);
				tween.duration = JsonPath.getFloat(dic, "duration", 1.0f);
				tween.startDelay = JsonPath.getFloat(dic, "delay", 0.0f);

				if (dic.ContainsKey("easing")) {
					string easingText = dic["easing"].ToString();

					// Easing and style are matched by exact enum name by walking every value; a
					// name that matches none leaves the component's default in place instead of
					// throwing.
					foreach (Tween.Easing easing in Enum.GetValues(typeof(Tween.Easing))) {
						if (easing.ToString() == easingText) {
							tween.easing = easing;
							break;
						}
					}
				}

				if (dic.ContainsKey("style")) {
					string styleText = dic["style"].ToString();

					foreach (Tween.Style style in Enum.GetValues(typeof(Tween.Style))) {
						if (style.ToString() == styleText) {
							tween.style = style;
							break;
						}
					}
				}
			}
		}
	}
}

}
