/*
 * Steps through the frames of a col by row sprite sheet by setting the UV rectangle on a RawImage,
 * or on a TextureUvOverride when no RawImage is present.
 */
using UnityEngine;

namespace Lannedex.UI
{
  /// <summary>
  /// UVパターン切り替え用のTween
  /// </summary>
  [AddComponentMenu("Lannedex/UI/Tween/Tween UV Perrern")]
  public class TweenUvPattern : Tween
  {
    public int from;
    public int to;

    public int col = 1;
    public int row = 1;

    UnityEngine.UI.RawImage rawimage;
    TextureUvOverride uvover;

    protected override void CaptureFrom()
    {
      // The components are looked up once here, so OnSetValue changes nothing until CaptureFrom
      // has run.
      rawimage = GetComponent<UnityEngine.UI.RawImage>();
      if (rawimage == null)
      {
        uvover = GetComponent<TextureUvOverride>();
      }
    }

    protected override void OnSetValue(float par)
    {
      // The frame is truncated, then wrapped by row*col. With from 0, to 8, par 0.5, col 4 and row
      // 2, val is 4, giving x 0 and y 1. The rect then starts at (0, 0.5) and is 0.25 wide by 0.5
      // high.
      int val = (from + (int)((to - from) * par)) % (row*col);

      int x = val % col;
      int y = val / col;
      
      if (rawimage != null)
      {
        rawimage.uvRect = new Rect((float)x / (float)col, (float)y / (float)row, 1f / col, 1f / row);
      }
      else if (uvover != null)
      {
        uvover.u0 = (float)x / (float)col;
        uvover.v0 = (float)y / (float)row;
        uvover.u1 = uvover.u0 + 1f / col;
        uvover.v1 = uvover.v0 + 1f / row;
      }
    }
  }
}
