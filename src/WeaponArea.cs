using System;
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class WeaponArea : MonoBehaviour, IUpdateSync
{
	[SerializeField]
	private int minArcDegree = 60;

	[SerializeField]
	private bool clipDirection;

	/// <summary>
	/// Each detector keeps the last value, so the arc is rebuilt only when range, direction or
	/// scale changes.
	/// </summary>
	private readonly ChangeDetector<(float s, float e)> rangeDetector = new ChangeDetector<(float, float)>((0f, 0f));

	private readonly ChangeDetector<(Vector2 dir, float degree)> dirDetector = new ChangeDetector<(Vector2, float)>((Vector2.zero, 0f));

	private readonly ChangeDetector<float> scaleDetector = new ChangeDetector<float>(0f);

	private IMember owner;

	private LineRenderer line;

	/// <summary>
	/// Setting true does nothing; only hiding is handled here.
	/// </summary>
	public bool UpdateEnabled
	{
		get
		{
			return base.gameObject.activeSelf;
		}
		set
		{
			if (!value)
			{
				base.gameObject.SetActive(value);
			}
		}
	}

	public void Setup(IMember owner)
	{
		this.owner = owner;
		line = GetComponent<LineRenderer>();
	}

	public void UpdateMaterial()
	{
		if (owner.Team != null)
		{
			line.material = SingletonMonoBehaviour<CharaLoader>.Instance.GetAreaMaterial(owner.Team.PartyColor);
		}
	}

	private void FixedUpdate()
	{
		// Cancels the owner's horizontal scale so the arc keeps its size. An owner scale of zero
		// would divide by zero.
		if (scaleDetector.Update(owner.gameObject.transform.localScale.x))
		{
			base.transform.localScale = Vector3.one / scaleDetector.Value;
		}
		// Direction only matters when the arc is clipped to the weapon's spread.
		bool flag = clipDirection && dirDetector.Update((owner.Dir2, owner.Weapon.Degree));
		if (!rangeDetector.Update((owner.Weapon.Range.s, owner.Weapon.Range.e)) && !flag)
		{
			return;
		}
		UpdateArc();
	}

	private void OnValidate()
	{
		UpdateArc();
	}

	private void UpdateArc()
	{
		if (minArcDegree <= 0 || owner == null)
		{
			return;
		}
		TileRange range = owner.Weapon.Range;
		// The line runs along the middle of the ring, and its width covers the range band. For
		// example, S 5 and E 1 give radius 3 and width 4.
		float num = (range.S + range.E) / 2f;
		float width = range.S - range.E;
		float num2 = Vector2.SignedAngle(Vector2.right, owner.Dir2);
		// When not clipped, the arc leaves a gap of minArcDegree degrees around the facing
		// direction.
		float num3 = 360f - (float)minArcDegree;
		if (clipDirection)
		{
			num3 = owner.Weapon.Degree;
		}
		float num4 = num2 - num3 / 2f;
		float num5 = num2 + num3 / 2f;
		// Uses at least 10 segments, so short arcs stay smooth.
		int num6 = Mathf.Max(10, Mathf.CeilToInt((num5 - num4) / (float)minArcDegree));
		line.startWidth = width;
		line.endWidth = width;
		line.positionCount = num6 + 1;
		// The arc is closed only when it spans the full unclipped sweep.
		line.loop = num5 - num4 >= 360f - (float)minArcDegree;
		Vector3[] array = new Vector3[num6 + 1];
		for (int i = 0; i <= num6; i++)
		{
			float f = MathF.PI / 180f * (num4 + (float)i * (num5 - num4) / (float)num6);
			float num7 = Mathf.Cos(f) * num;
			float num8 = Mathf.Sin(f) * num;
			array[i] = new Vector3(num7, num8, 0f);
		}
		line.SetPositions(array);
	}
}
