/*
 * Draws a progress arc around its owner with a LineRenderer. Setup must run first to place the
 * circle and cache the renderer. After that, each SetProgress call redraws the arc from the top
 * through 360 times progress degrees.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class ActionCircle : MonoBehaviour
{
	[SerializeField]
	private int width;

	private LineRenderer line;

	private int radius;

	private float progress;

	public void Setup(IMember owner)
	{
		base.transform.localPosition = new Vector3(0f, owner.BodySize / 4);
		radius = owner.BodySize / 2;
		line = GetComponent<LineRenderer>();
	}

	public void SetProgress(float progress)
	{
		this.progress = progress;
		UpdateCircle();
	}

	private void UpdateCircle()
	{
		int startDegree = 0;
		float endDegree = 360f * progress;
		// There is one segment per 5 degrees, but never fewer than 10: progress 0.5 gives 180 / 5
		// = 36 segments, and progress 0.1 gives 10.
		int segmentCount = Mathf.Max(10, Mathf.CeilToInt((endDegree - startDegree) / 5f));
		float segmentDegree = (endDegree - startDegree) / segmentCount;
		line.startWidth = width;
		line.endWidth = width;
		line.positionCount = segmentCount + 1;
		// A full circle closes the line back onto its first point.
		line.loop = progress >= 1f;
		Vector3[] positions = new Vector3[segmentCount + 1];
		for (int i = 0; i <= segmentCount; i++)
		{
			float f = Mathf.Deg2Rad * i * segmentDegree;
			// Sin for x and cos for y start the arc at the top and sweep it clockwise.
			float x = Mathf.Sin(f) * radius;
			float y = Mathf.Cos(f) * radius;
			positions[i] = new Vector3(x, y);
		}
		line.SetPositions(positions);
	}
}
