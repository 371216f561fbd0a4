/*
 * Draws the owner's weapon reach as a ring or an arc with a LineRenderer, placed at the middle of
 * the range and as wide as its span. Setup must run first. Each fixed tick, change detectors watch
 * the owner's scale, the range and, when clipDirection is on, the facing and weapon degree, and
 * the arc is redrawn only when one changes. UpdateMaterial colours the line by the owner's team.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class WeaponArea : MonoBehaviour, IUpdateSync
{
	[SerializeField]
	private int minArcDegree = 60;

	[SerializeField]
	private bool clipDirection;

	private readonly ChangeDetector<(float s, float e)> rangeDetector = new ChangeDetector<(float, float)>((0f, 0f));

	private readonly ChangeDetector<(Vector2 dir, float degree)> dirDetector = new ChangeDetector<(Vector2, float)>((Vector2.zero, 0f));

	private readonly ChangeDetector<float> scaleDetector = new ChangeDetector<float>(0f);

	private IMember owner;

	private LineRenderer line;

	public bool UpdateEnabled
	{
		get
		{
			return base.gameObject.activeSelf;
		}
		// Setting false hides the object, and setting true leaves it as it is.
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
		if (scaleDetector.Update(owner.gameObject.transform.localScale.x))
		{
			// Counter-scaling keeps the ring at tile scale: owner scale 2 gives a local scale of
			// 0.5.
			base.transform.localScale = Vector3.one / scaleDetector.Value;
		}
		// Short-circuiting leaves dirDetector untouched when clipping is off.
		bool dirChanged = clipDirection && dirDetector.Update((owner.Dir2, owner.Weapon.Degree));
		// The range detector is checked first, so it records the latest range every tick even when
		// the direction also changed.
		if (!rangeDetector.Update((owner.Weapon.Range.s, owner.Weapon.Range.e)) && !dirChanged)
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
		// The owner is null until Setup, which includes OnValidate calls in the editor.
		if (minArcDegree <= 0 || owner == null)
		{
			return;
		}
		TileRange range = owner.Weapon.Range;
		float radius = (range.S + range.E) / 2f;
		// With S = 5 and E = 3, the radius is 4 and the width is 2.
		float width = range.S - range.E;
		float facingDegree = Vector2.SignedAngle(Vector2.right, owner.Dir2);
		// Without clipping, the arc leaves a gap of minArcDegree: the default draws 300°.
		float arcDegree = 360f - minArcDegree;
		if (clipDirection)
		{
			arcDegree = owner.Weapon.Degree;
		}
		float startDegree = facingDegree - arcDegree / 2f;
		float endDegree = facingDegree + arcDegree / 2f;
		// minArcDegree also sets the segment size: 300 / 60 = 5, which is raised to the minimum of
		// 10.
		int segments = Mathf.Max(10, Mathf.CeilToInt((endDegree - startDegree) / minArcDegree));
		line.startWidth = width;
		line.endWidth = width;
		line.positionCount = segments + 1;
		// An unclipped arc always meets this test and closes into a loop; a clipped arc loops only
		// if the weapon degree is that large.
		line.loop = endDegree - startDegree >= 360f - minArcDegree;
		Vector3[] positions = new Vector3[segments + 1];
		for (int i = 0; i <= segments; i++)
		{
			float angle = Mathf.Deg2Rad * (startDegree + i * (endDegree - startDegree) / segments);
			float x = Mathf.Cos(angle) * radius;
			float y = Mathf.Sin(angle) * radius;
			positions[i] = new Vector3(x, y, 0f);
		}
		line.SetPositions(positions);
	}
}
