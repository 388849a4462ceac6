/*
 * Drives the emission rate of a uGuiParticleSystem found at capture, blending from toward to by
 * par.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Lannedex.UI {
[AddComponentMenu("Lannedex/UI/Tween/Tween Particle")]
public class TweenParticle : Tween
{
	[SerializeField] public float from;
	[SerializeField] public float to = 10.0f;
	uGuiParticleSystem particle;
	
	protected override void CaptureFrom()
	{
		particle = GetComponent<uGuiParticleSystem>();
	}

	protected override void OnSetValue(float par)
	{
		// The cast truncates: from 0 to 10 at par 0.55 gives 5.
		particle.emissionRate = (int)(from * (1.0f - par) + to * par);
	}
}

}
