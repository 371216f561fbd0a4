/*
 * Heat(sec) makes IsHot true until Time.time passes now plus sec, after which the expiry resets to
 * 0.
 */
using UnityEngine;

/// <summary>
/// 指定時間、押下不可にする受信機
/// </summary>
public class RepeatGuard
{
	private float timeHeatOut;
	public bool IsHot {
		get {
			if(timeHeatOut <= 0){ return false; }

			if(Time.time >= timeHeatOut){
				timeHeatOut = 0;
				return false;
			}
			return true;
		}
	}

	public void Heat(float sec)
	{
		timeHeatOut = Time.time + sec;
	}
}
