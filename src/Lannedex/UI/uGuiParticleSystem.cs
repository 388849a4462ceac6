using UnityEngine;

namespace Lannedex.UI
{
  /// <summary>
  /// Emits emissionRate particles a second from the centre of its rect, each flying off in a
  /// random direction at speed and shrinking from startSize to endSize as it fades from
  /// startColor to endColor.
  /// </summary>
  [AddComponentMenu("Lannedex/UI/uGui Particle System")]
  public class uGuiParticleSystem : uGuiParticleBase
  {
    public float emissionRate = 10.0f;
    public float lifeTime = 1.0f;
    public float speed = 100.0f;
    public float startSize = 20.0f;
    public float endSize = 0.0f;
    public Color startColor = Color.white;
    public Color endColor = Color.clear;

    float emission;

    protected override void Update()
    {
      emission += emissionRate * Time.deltaTime;
      if (emission >= 1.0f)
      {
        Vector2 center = GetPixelAdjustedRect().center;
        while (emission >= 1.0f)
        {
          emission -= 1.0f;
          float rad = Random.value * Mathf.PI * 2.0f;
          Vector2 velocity = new Vector2(Mathf.Cos(rad), Mathf.Sin(rad)) * speed;
          AddParticle(lifeTime, 0.0f, center, velocity, 0.0f, startSize, startColor, 0.0f,
            velocity, 0.0f, endSize, endColor, 0.0f);
        }
      }
      base.Update();
    }
  }
}
