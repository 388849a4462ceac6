/*
 * Animates a colour property named by colorName on Graphic materials. CaptureFrom gives each
 * Graphic its own instantiated copy of its material, on all children when isRecusive is set or on
 * this object only otherwise, and keeps the copies. OnSetValue writes the interpolated colour into
 * every copy.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

namespace Lannedex.UI
{
  /// <summary>
  /// Shaderのカラープロパティのアニメーション
  /// </summary>
  [AddComponentMenu("Lannedex/UI/Tween/Tween Shader Color")]
  public class TweenShaderColor : Tween
  {
    [SerializeField]
    public Color from = Color.white;
    [SerializeField]
    public Color to = Color.white;

    public string colorName = "_Color";

    public bool isRecusive = true;

    List<Material> childMaterials;

    protected override void CaptureFrom()
    {
      // 初期値取得
      childMaterials = new List<Material>();
      if (isRecusive)
      {
        // 子オブジェクトを再帰的に検索する
        foreach (var g in GetComponentsInChildren<Graphic>())
        {
          // The copy keeps the colour change from reaching other Graphics that share the original
          // material.
          var m = GameObject.Instantiate(g.material);
          childMaterials.Add(m);
          g.material = m;
        }
      }
      else
      {
        // 自オブジェクトだけ
        foreach (var g in GetComponents<Graphic>())
        {
          var m = UnityEngine.Object.Instantiate(g.material);
          childMaterials.Add(m);
          g.material = m;
        }
      }
    }

    protected override void OnSetValue(float par)
    {
      // 値変更
      if (childMaterials != null)
      {
        // This is a linear blend, so at par 0.25 the colour is 75% from and 25% to. Nothing is
        // written before CaptureFrom has filled the list.
        var c = from * (1f - par) + to * par;
        foreach (var m in childMaterials)
        {
          m.SetColor(colorName, c);
        }
      }
    }
  }
}
