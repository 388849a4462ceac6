/*
 * Rotates the transform from from to to, snapping each Euler axis to a multiple of step and then
 * adding origin.
 */
using UnityEngine;

namespace Lannedex.UI
{
  /// <summary>
  /// 回転ステップ用のTween
  /// </summary>
  [AddComponentMenu("Lannedex/UI/Tween/Tween Step Rotation")]
  public class TweenStepRotation : Tween
  {
    public Vector3 from = Vector3.zero;
    public Vector3 to = Vector3.zero;
    public Vector3 origin = Vector3.zero;

    public Vector3 step = Vector3.one;

    protected override void OnSetValue(float par)
    {
      // 値変更
      var c = Vector3.Lerp(from, to, par);
      // With step.z 45 and an interpolated z of 100, 100/45 ≈ 2.22 rounds to 2, giving origin.z +
      // 90.
      transform.localRotation = Quaternion.Euler(new Vector3(
        origin.x + Mathf.Round(c.x / step.x) * step.x,
        origin.y + Mathf.Round(c.y / step.y) * step.y,
        origin.z + Mathf.Round(c.z / step.z) * step.z));
    }
  }
}
