/*
 * Converts tween components to and from string-keyed dictionaries shaped for JSON.
 * ImportTweenFromJson adds one component chosen by "type" and fills it in. ExportTweenToJson
 * writes the same keys back out: type, plus from and to as each kind needs, then label, easing,
 * style, startDelay, duration and play. Unlike TweenDeserialize, import requires several keys and
 * throws on bad input instead of skipping it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Lannedex;
using Lannedex.Util;

namespace Lannedex.UI {

public class TweenSerializer
{
	/// <summary>
	/// Returns the new component, or null when "type" names no known kind, in which case nothing is
	/// added.
	/// </summary>
	public static Tween ImportTweenFromJson(GameObject gobj, Dictionary<string, object> dic)
	{
		Tween tween = null;
		
		// Indexing throws KeyNotFoundException when "type" is absent. The same holds below for
		// "easing" and "style", and for "from" and "to" in the colour kinds.
		var type = dic["type"].ToString();
		
		switch (type) {
		case "position" : {
				var tpos = gobj.AddComponent<TweenPosition>();
				tpos.from = JsonPath.getVector3(dic, "from", Vector3.zero);
				tpos.to = JsonPath.getVector3(dic, "to", Vector3.zero);
				tween = tpos;
			}
			break;

		case "positionTo" : {
				var tpos = gobj.AddComponent<TweenPositionTo>();
				tpos.to = JsonPath.getVector3(dic, "to", Vector3.zero);
				tween = tpos;
			}
			break;

		case "rotation" : {
				var trot = gobj.AddComponent<TweenRotation>();
				trot.from = JsonPath.getVector3(dic, "from", Vector3.zero);
				trot.to = JsonPath.getVector3(dic, "to", Vector3.zero);
				tween = trot;
			}
			break;

		case "rotationTo" : {
				var trot = gobj.AddComponent<TweenRotationTo>();
				trot.to = JsonPath.getVector3(dic, "to", Vector3.zero);
				tween = trot;
			}
			break;

		case "scale" : {
				var tscale = gobj.AddComponent<TweenScale>();
				// Here a missing scale endpoint reads as zero.
				tscale.from = JsonPath.getVector3(dic, "from", Vector3.zero);
				tscale.to = JsonPath.getVector3(dic, "to", Vector3.zero);
				tween = tscale;
			}
			break;

		case "scaleTo" : {
				var tscale = gobj.AddComponent<TweenScaleTo>();
				tscale.to = JsonPath.getVector3(dic, "to", Vector3.zero);
				tween = tscale;
			}
			break;

		case "alpha" : {
			var talpha = gobj.AddComponent<TweenAlpha>();
			talpha.from = JsonPath.getFloat(dic, "from", 1.0f);
			talpha.to = JsonPath.getFloat(dic, "to", 1.0f);
			tween = talpha;
			}
			break;

		case "alphaTo" : {
			var talpha = gobj.AddComponent<TweenAlphaTo>();
			talpha.to = JsonPath.getFloat(dic, "to", 1.0f);
			tween = talpha;
			}
			break;

		case "color" : {
				var tcolor = gobj.AddComponent<TweenColor>();
				tcolor.from = JsonPath.objectToColor(dic["from"]);
				tcolor.to = JsonPath.objectToColor(dic["to"]);
				tween = tcolor;
			}
			break;

		case "colorTo" : {
				var tcolor = gobj.AddComponent<TweenColorTo>();
				tcolor.to = JsonPath.objectToColor(dic["to"]);
				tween = tcolor;
			}
			break;
		}
		
		if (tween != null) {
			// Enum.Parse needs an exact, case-sensitive enum name and throws ArgumentException
			// otherwise; the export side writes names with ToString, so its output parses back.
			tween.easing = (Tween.Easing)Enum.Parse(typeof(Tween.Easing), dic["easing"].ToString());
			tween.style = (Tween.Style)Enum.Parse(typeof(Tween.Style), dic["style"].ToString());
			tween.label = JsonPath.getString(dic, "label", string.Empty);
			// The delay key here is "startDelay", duration defaults to 0, and a tween without
			// "play" starts disabled.
			tween.startDelay = JsonPath.getFloat(dic, "startDelay", 0.0f);
			tween.duration = JsonPath.getFloat(dic, "duration", 0.0f);
			tween.enabled = JsonPath.getBool(dic, "play", false);
		}
		
		return	tween;
	}

	/// <summary>
	/// Writes one tween as a dictionary. Vectors become three-element lists such as [0, 1, 0],
	/// alpha values stay plain floats, and colours go through JsonPath.objectToJson.
	/// </summary>
	public static Dictionary<string, object> ExportTweenToJson(Tween tween)
	{
		var json = new Dictionary<string, object>();

		// Each test uses is, so the first matching branch decides which type name is written.
		if (tween is TweenPosition) {
			json["type"] = "position";
			var tpos = tween as TweenPosition;
			var f = tpos.from;
			var t = tpos.to;
			json["from"] = new List<object> {f.x, f.y, f.z};
			json["to"] = new List<object> {t.x, t.y, t.z};
		} else if (tween is TweenPositionTo) {
			json["type"] = "positionTo";
			var tpos = tween as TweenPositionTo;
			var t = tpos.to;
			json["to"] = new List<object> {t.x, t.y, t.z};
		} else if (tween is TweenRotation) {
			json["type"] = "rotation";
			var trot = tween as TweenRotation;
			var f = trot.from;
			var t = trot.to;
			json["from"] = new List<object> {f.x, f.y, f.z};
			json["to"] = new List<object> {t.x, t.y, t.z};
		} else if (tween is TweenRotationTo) {
			json["type"] = "rotationTo";
			var trot = tween as TweenRotationTo;
			var t = trot.to;
			json["to"] = new List<object> {t.x, t.y, t.z};
		} else if (tween is TweenScale) {
			json["type"] = "scale";
			var tscale = tween as TweenScale;
			var f = tscale.from;
			var t = tscale.to;
			json["from"] = new List<object> {f.x, f.y, f.z};
			json["to"] = new List<object> {t.x, t.y, t.z};
		} else if (tween is TweenScaleTo) {
			json["type"] = "scaleTo";
			var tscale = tween as TweenScaleTo;
			var t = tscale.to;
			json["to"] = new List<object> {t.x, t.y, t.z};
		} else if (tween is TweenAlpha) {
			json["type"] = "alpha";
			var talpha = tween as TweenAlpha;
			json["from"] = talpha.from;
			json["to"] = talpha.to;
		} else if (tween is TweenAlphaTo) {
			json["type"] = "alphaTo";
			var talpha = tween as TweenAlphaTo;
			json["to"] = talpha.to;
		} else if (tween is TweenColor) {
			json["type"] = "color";
			var tcolor = tween as TweenColor;
			json["from"] = JsonPath.objectToJson(tcolor.from);
			json["to"] = JsonPath.objectToJson(tcolor.to);
		} else if (tween is TweenColorTo) {
			json["type"] = "colorTo";
			var tcolor = tween as TweenColorTo;
			json["to"] = JsonPath.objectToJson(tcolor.to);
		} else {
			// An unsupported tween is logged but still gets the shared keys, so the result has no
			// "type" and ImportTweenFromJson would throw on it.
			Debug.LogError("Unsupported : " + tween.ToString());
		}

		// Label is written only when set; ImportTweenFromJson reads it back.
		if (!string.IsNullOrEmpty(tween.label)) {
			json["label"] = tween.label;
		}
		
		json["easing"] = tween.easing.ToString();
		json["style"] = tween.style.ToString();
		json["startDelay"] = tween.startDelay;
		json["duration"] = tween.duration;
		// "play" records whether the component is enabled, and import restores that value into
		// enabled.
		json["play"] = tween.enabled;

		return json;
	}
}

}
