using System;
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
		// BodySize is an integer, so the divisions by 4 and 2 drop any remainder.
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
		int num = 0;
		// The ring starts at 12 o'clock and runs clockwise because sine is used for x. Progress
		// 0.5 gives a half ring.
		float num2 = 360f * progress;
		// Uses one segment per 5 degrees and at least 10; a full ring uses 72.
		int num3 = Mathf.Max(10, Mathf.CeilToInt((num2 - (float)num) / 5f));
		float num4 = (num2 - (float)num) / (float)num3;
		line.startWidth = width;
		line.endWidth = width;
		line.positionCount = num3 + 1;
		// The ring is closed once progress reaches 1.
		line.loop = progress >= 1f;
		Vector3[] array = new Vector3[num3 + 1];
		for (int i = 0; i <= num3; i++)
		{
			float f = MathF.PI / 180f * (float)i * num4;
			float x = Mathf.Sin(f) * (float)radius;
			float y = Mathf.Cos(f) * (float)radius;
			array[i] = new Vector3(x, y);
		}
		line.SetPositions(array);
	}
}
