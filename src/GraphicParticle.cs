/*
 * Simulates a fixed-size pool of particles rising across the rect and draws each one as a textured
 * quad. Awake fills the pool at staggered ages. Update ages and moves the particles every frame,
 * replaces each expired one with a fresh particle, and marks the mesh dirty so OnPopulateMesh
 * rebuilds it. power, set through SetPower, scales speed, start height and size, so at 0 nothing
 * moves and every quad is skipped.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///   <para>Graphic component to draw a simple particle effect.</para>
/// </summary>
[RequireComponent(typeof(CanvasRenderer))]
public class GraphicParticle : Graphic
{
	[Header("Particle Settings")]
	[SerializeField]
	private Sprite fireSprite;
	[SerializeField]
	private int maxParticles = 30;
	[SerializeField]
	private Vector2 velocity = new Vector2(0, 8);
	[SerializeField]
	private float lifetime = 1;
	[SerializeField]
	private float radius = 8;
	[SerializeField]
	private AnimationCurve sizeCurve;
	[SerializeField]
	private Gradient gradient;
	[SerializeField, Range(0, 1)]
	private float power;

	private struct Particle
	{
		public Vector2 position;
		public float remainingLifetime;
		public float size;
		public Color color;
	}

	private List<Particle> particles = new List<Particle>(30);

    public override Texture mainTexture
    {
        get
        {
			if (fireSprite != null)
			{
				return fireSprite.texture;
			}
			return base.mainTexture;
        }
    }
    protected override void Awake()
	{
		base.Awake();

		for (int i = 0; i < maxParticles; i++)
		{
			// Spreading ages over i/maxParticles keeps the particles from all expiring on the same
			// frame.
			particles.Add(CreateParticleData((float)i / maxParticles));
		}
	}

	private void Update()
	{
		float elapsed = Time.deltaTime;

		var rootVell = velocity * elapsed * power;
		for (int i = particles.Count - 1; i >= 0; --i)
		{
			var particle = particles[i];
			particle.remainingLifetime -= elapsed;
			if (particle.remainingLifetime <= 0)
			{
				particles.RemoveAt(i);
				// Because the loop runs backward, the replacement appended at the end is not
				// visited until the next frame.
				particles.Add(CreateParticleData(0));
			}
			else
			{
				particle.position += rootVell;
				var t = 1f - particle.remainingLifetime / lifetime;
				particle.size = radius * sizeCurve.Evaluate(t) * power;
				particle.color = gradient.Evaluate(t);
				particles[i] = particle;
			}
		}

		// redraw the particles
		SetVerticesDirty();
	}


	private Particle CreateParticleData(float life = 0)
	{
		Particle p = new Particle();
		// Start height is how far the particle would have risen by age life: velocity.y 8,
		// lifetime 1, life 0.5 and power 1 give y 4.
		p.position = new Vector2(Random.Range(0, rectTransform.rect.width), velocity.y * lifetime * life * power);
		p.remainingLifetime = lifetime * (1f - life) * Random.Range(1f, 1.5f);
		p.size = radius * sizeCurve.Evaluate(life) * power;
		p.color = gradient.Evaluate(life);
		return p;
	}

	protected override void OnPopulateMesh(VertexHelper vh)
	{
		vh.Clear();
		var index = 0;

		foreach (var p in particles)
		{
			var r = p.size;
			if (r <= 0)
			{
				continue;
			}
			var vert = UIVertex.simpleVert;
			vert.color = p.color;

			var center = p.position;
			vert.position = center + new Vector2(-r, -r);
			vert.uv0 = new Vector2(0, 0);
			vh.AddVert(vert);

			vert.position = center + new Vector2(-r, r);
			vert.uv0 = new Vector2(0, 1);
			vh.AddVert(vert);

			vert.position = center + new Vector2(r, r);
			vert.uv0 = new Vector2(1, 1);
			vh.AddVert(vert);

			vert.position = center + new Vector2(r, -r);
			vert.uv0 = new Vector2(1, 0);
			vh.AddVert(vert);

			vh.AddTriangle(index, index + 1, index + 2);
			vh.AddTriangle(index, index + 2, index + 3);

			index += 4;
		}
	}

	public void SetPower(float p)
	{
		// Example with radius 8: p 0.1 gives 0.8 and sets power to 0, while p 0.2 gives 1.6 and
		// sets power to 0.2.
		if (radius * p < 1f)
		{
			power = 0;
			return;
		}
		power = Mathf.Clamp01(p);
	}
}
