using UnityEngine;

namespace Lannedex.UI
{
  /// <summary>
  /// Emits emissionRate particles a second from the centre of its rect, each flying off in a
  /// random direction and shrinking and fading away over its life.
  /// </summary>
  [AddComponentMenu("Lannedex/UI/uGui Particle System")]
  public class uGuiParticleSystem : uGuiParticleBase
  {
    public float emissionRate = 10.0f;

    private const float LIFETIME = 1.0f;
    private const float SPEED = 100.0f;
    private const float SIZE = 20.0f;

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
          Vector2 velocity = new Vector2(Mathf.Cos(rad), Mathf.Sin(rad)) * SPEED;
          AddParticle(LIFETIME, 0.0f, center, velocity, 0.0f, SIZE, Color.white, 0.0f,
            velocity, 0.0f, 0.0f, Color.clear, 0.0f);
        }
      }
      base.Update();
    }
  }
}
