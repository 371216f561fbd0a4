/*
 * Averages the last windowSize recorded vectors, keeping a running sum so each Record costs
 * constant time. Avg is null until the window is full.
 */
using System.Collections.Generic;
using UnityEngine;

public class MovingAverage
{
	private readonly int windowSize;
	private readonly Queue<Vector2> window;
	private Vector2 currentSum;

	public MovingAverage(int windowSize)
	{
		this.windowSize = windowSize;
		this.window = new Queue<Vector2>(windowSize);
		this.currentSum = Vector2.zero;
	}

	public void Record(Vector2 newValue)
	{
		// Once full, the oldest value leaves the sum before the new one enters; window 3 with x
		// values 1,2,3 then 4 gives sum 9 and average 3.
		if(window.Count >= windowSize)
		{
			Vector2 oldestValue = window.Dequeue();
			currentSum -= oldestValue;
		}

		window.Enqueue(newValue);
		currentSum += newValue;
	}

	public Vector2? Avg{ get{
		if(window.Count < windowSize) {
			return null;
		}
		return currentSum / window.Count;
	}}
}
