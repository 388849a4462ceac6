using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Lannedex.Util
{
  /// <summary>
  /// Reads values out of parsed JSON (MiniJSON's Dictionary&lt;string, object&gt;, List&lt;object&gt;,
  /// strings, long, double, bool) and the float and int values that code stores in it.
  /// A path is dotted; on a list a number steps to that element, so "LockKeys.3.keys" is the
  /// "keys" member of the fourth element of "LockKeys". A path that does not lead to a value of
  /// the asked kind gives the default.
  /// </summary>
  public static class JsonPath
  {
    /// <summary>
    /// The value at the path, or null. A null or empty path gives the object itself.
    /// </summary>
    static object Find(object obj, string path)
    {
      if (string.IsNullOrEmpty(path))
      {
        return obj;
      }
      object cur = obj;
      foreach (string key in path.Split('.'))
      {
        if (cur is IDictionary)
        {
          var dic = (IDictionary)cur;
          if (!dic.Contains(key))
          {
            return null;
          }
          cur = dic[key];
        }
        else if (cur is IList)
        {
          var list = (IList)cur;
          int idx;
          if (!int.TryParse(key, NumberStyles.Integer, CultureInfo.InvariantCulture, out idx) || idx < 0 || idx >= list.Count)
          {
            return null;
          }
          cur = list[idx];
        }
        else
        {
          return null;
        }
      }
      return cur;
    }

    static bool IsNumber(object v)
    {
      return v is long || v is int || v is double || v is float || v is short || v is byte || v is uint || v is ulong || v is decimal;
    }

    static bool ToDouble(object v, out double d)
    {
      if (IsNumber(v))
      {
        d = Convert.ToDouble(v, CultureInfo.InvariantCulture);
        return true;
      }
      d = 0;
      return false;
    }

    public static string getString(this object obj, string path, string def = null)
    {
      object v = Find(obj, path);
      if (v == null || v is IDictionary || v is IList)
      {
        return def;
      }
      if (v is string)
      {
        return (string)v;
      }
      return Convert.ToString(v, CultureInfo.InvariantCulture);
    }

    public static int getInt(this object obj, string path, int def = 0)
    {
      return objectToInt(Find(obj, path), def);
    }

    public static float getFloat(this object obj, string path, float def = 0f)
    {
      double d;
      return ToDouble(Find(obj, path), out d) ? (float)d : def;
    }

    public static bool getBool(this object obj, string path, bool def = false)
    {
      object v = Find(obj, path);
      return v is bool ? (bool)v : def;
    }

    public static List<object> getList(this object obj, string path, List<object> def = null)
    {
      var v = Find(obj, path) as List<object>;
      return v != null ? v : def;
    }

    public static Dictionary<string, object> getDictionary(this object obj, string path, Dictionary<string, object> def = null)
    {
      var v = Find(obj, path) as Dictionary<string, object>;
      return v != null ? v : def;
    }

    /// <summary>
    /// From a list of at least two numbers, [x, y].
    /// </summary>
    public static Vector2 getVector2(this object obj, string path, Vector2 def = default(Vector2))
    {
      float[] f = ToFloats(Find(obj, path), 2);
      return f != null ? new Vector2(f[0], f[1]) : def;
    }

    /// <summary>
    /// From a list of at least three numbers, [x, y, z].
    /// </summary>
    public static Vector3 getVector3(this object obj, string path, Vector3 def = default(Vector3))
    {
      float[] f = ToFloats(Find(obj, path), 3);
      return f != null ? new Vector3(f[0], f[1], f[2]) : def;
    }

    /// <summary>
    /// The first n elements of a list as floats, or null when it is not a list of at least n
    /// numbers.
    /// </summary>
    static float[] ToFloats(object v, int n)
    {
      var list = v as IList;
      if (list == null || list.Count < n)
      {
        return null;
      }
      var f = new float[n];
      for (int i = 0; i < n; i++)
      {
        double d;
        if (!ToDouble(list[i], out d))
        {
          return null;
        }
        f[i] = (float)d;
      }
      return f;
    }

    /// <summary>
    /// A number (a fraction is cut toward zero) as an int, else def.
    /// </summary>
    public static int objectToInt(object obj, int def = 0)
    {
      if (obj is int)
      {
        return (int)obj;
      }
      if (obj is long)
      {
        return (int)(long)obj;
      }
      double d;
      if (ToDouble(obj, out d) && !double.IsNaN(d) && !double.IsInfinity(d))
      {
        return (int)d;
      }
      return def;
    }

    /// <summary>
    /// Any value as JSON text by MiniJSON's Serialize; a Color as [r, g, b, a].
    /// </summary>
    public static string objectToJson(object obj)
    {
      if (obj is Color)
      {
        var c = (Color)obj;
        obj = new List<object> { c.r, c.g, c.b, c.a };
      }
      return MiniJSON.Json.Serialize(obj);
    }

    /// <summary>
    /// Reads a colour back from what objectToJson wrote for it (the text "[r, g, b, a]"), or from
    /// that list already parsed, or from a Color. Three numbers give an opaque colour; anything
    /// else gives white.
    /// </summary>
    public static Color objectToColor(object obj)
    {
      if (obj is Color)
      {
        return (Color)obj;
      }
      if (obj is string)
      {
        obj = MiniJSON.Json.Deserialize((string)obj);
      }
      var list = obj as IList;
      float[] f = ToFloats(list, 3);
      if (f == null)
      {
        return Color.white;
      }
      float a = 1f;
      double d;
      if (list.Count >= 4 && ToDouble(list[3], out d))
      {
        a = (float)d;
      }
      return new Color(f[0], f[1], f[2], a);
    }

    /// <summary>
    /// A deep copy: dictionaries and lists are copied all the way down; other values are shared.
    /// </summary>
    public static object copyObject(object obj)
    {
      if (obj is IDictionary)
      {
        var src = (IDictionary)obj;
        var dic = new Dictionary<string, object>();
        foreach (DictionaryEntry kv in src)
        {
          dic[kv.Key.ToString()] = copyObject(kv.Value);
        }
        return dic;
      }
      if (obj is IList)
      {
        var list = new List<object>();
        foreach (object v in (IList)obj)
        {
          list.Add(copyObject(v));
        }
        return list;
      }
      return obj;
    }

    /// <summary>
    /// Merges src over dst (dst is changed and returned): a key in both whose values are both
    /// dictionaries is merged the same way; any other key of src replaces dst's value with a copy
    /// of its own.
    /// </summary>
    public static Dictionary<string, object> mergeDictionary(Dictionary<string, object> dst, Dictionary<string, object> src)
    {
      if (dst == null || src == null)
      {
        return dst;
      }
      foreach (var kv in src)
      {
        object old;
        var srcDic = kv.Value as Dictionary<string, object>;
        if (srcDic != null && dst.TryGetValue(kv.Key, out old) && old is Dictionary<string, object>)
        {
          mergeDictionary((Dictionary<string, object>)old, srcDic);
        }
        else
        {
          dst[kv.Key] = copyObject(kv.Value);
        }
      }
      return dst;
    }
  }
}
