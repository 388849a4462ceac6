using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Lannedex.UI
{
	/// <summary>
	/// A Graphic that draws particles: each is one quad (two triangles) in the mesh, centred on its
	/// position in the rect's local space (pivot at the origin). Over its life each particle's
	/// velocity, rotation, size, colour and gravity go from their start to their end values; the
	/// colour is tinted by the Graphic's colour. Subclasses add particles with AddParticle.
	/// </summary>
	[RequireComponent(typeof(CanvasRenderer))]
	public class uGuiParticleBase : Graphic
	{
		protected class Particle
		{
			public float life;
			public float delay;
			public float time;
			public Vector2 position;
			public Vector2 fall;
			public Vector2 startVelocity;
			public float startRotation;
			public float startSize;
			public Color startColor;
			public float startGravity;
			public Vector2 endVelocity;
			public float endRotation;
			public float endSize;
			public Color endColor;
			public float endGravity;
		}

		protected List<Particle> particles = new List<Particle>();

		/// <summary>
		/// Adds a particle that lives life seconds after waiting delay seconds (unseen meanwhile).
		/// Velocity is in units a second, rotation in degrees, size the quad's side, gravity a
		/// downward pull in units a second squared.
		/// </summary>
		public void AddParticle(float life, float delay, Vector2 position,
			Vector2 startVelocity, float startRotation, float startSize, Color startColor, float startGravity,
			Vector2 endVelocity, float endRotation, float endSize, Color endColor, float endGravity) {
			var p = new Particle();
			p.life = life;
			p.delay = delay;
			p.position = position;
			p.startVelocity = startVelocity;
			p.startRotation = startRotation;
			p.startSize = startSize;
			p.startColor = startColor;
			p.startGravity = startGravity;
			p.endVelocity = endVelocity;
			p.endRotation = endRotation;
			p.endSize = endSize;
			p.endColor = endColor;
			p.endGravity = endGravity;
			particles.Add(p);
			SetVerticesDirty();
		}

		protected virtual void Start() {
		}

		/// <summary>
		/// Ages and moves the particles and drops the ones whose life is over.
		/// </summary>
		protected virtual void Update() {
			if (particles.Count == 0) {
				return;
			}
			float dt = Time.deltaTime;
			for (int i = particles.Count - 1; i >= 0; i--) {
				var p = particles[i];
				if (p.delay > 0.0f) {
					p.delay -= dt;
					continue;
				}
				p.time += dt;
				if (p.time >= p.life) {
					particles.RemoveAt(i);
					continue;
				}
				float t = p.time / p.life;
				p.fall.y -= Mathf.Lerp(p.startGravity, p.endGravity, t) * dt;
				p.position += (Vector2.Lerp(p.startVelocity, p.endVelocity, t) + p.fall) * dt;
			}
			SetVerticesDirty();
		}

		protected override void OnPopulateMesh(VertexHelper vh) {
			vh.Clear();
			var verts = new List<UIVertex>();
			foreach (var p in particles) {
				if (p.delay > 0.0f) {
					continue;
				}
				float t = p.life > 0.0f ? Mathf.Clamp01(p.time / p.life) : 1.0f;
				float half = Mathf.Lerp(p.startSize, p.endSize, t) * 0.5f;
				float rad = Mathf.Lerp(p.startRotation, p.endRotation, t) * Mathf.Deg2Rad;
				float cos = Mathf.Cos(rad);
				float sin = Mathf.Sin(rad);
				Color c = (p.startColor * (1.0f - t) + p.endColor * t) * color;

				// Corners counter-clockwise from bottom-left, with their UVs.
				var quad = new UIVertex[4];
				for (int k = 0; k < 4; k++) {
					float u = (k == 1 || k == 2) ? 1.0f : 0.0f;
					float v = (k >= 2) ? 1.0f : 0.0f;
					float x = (u * 2.0f - 1.0f) * half;
					float y = (v * 2.0f - 1.0f) * half;
					var vert = new UIVertex();
					vert.position = new Vector3(p.position.x + x * cos - y * sin, p.position.y + x * sin + y * cos, 0.0f);
					vert.color = c;
					vert.uv0.x = u;
					vert.uv0.y = v;
					quad[k] = vert;
				}
				verts.Add(quad[0]);
				verts.Add(quad[1]);
				verts.Add(quad[2]);
				verts.Add(quad[2]);
				verts.Add(quad[3]);
				verts.Add(quad[0]);
			}
			vh.AddUIVertexTriangleStream(verts);
		}
	}
}
