/*
 * Weighted random picker over struct values. Each element stores the cumulative weight up to
 * itself, and a draw picks the first element whose cumulative weight exceeds the roll. Merge
 * appends another table's elements shifted by the current total. RandomPop removes an element and
 * shifts the later totals down by its weight.
 */
using System;
using System.Collections.Generic;
using UnityEngine;



/// <summary>
/// 重み付きランダム選択するテーブル
/// </summary>
public class RateTable<T>
	where T : struct
{
	/// <summary> 存在して良い重みの合計数 </summary>
	public int SumRate { get; private set; }

	private List<Element> elements = new List<Element>();

	private class Element
	{
		public int rate;
		public T value;
	}
	/// <summary>
	/// 要素を追加する
	/// </summary>
	public void Add(int rate, T value)
	{
		// A zero weight would add an element no roll can reach, so it is skipped.
		if(rate == 0) {
			return;
		}
		SumRate += rate;
		// Add(3,A) then Add(5,B) stores A at 3 and B at 8; rolls 0–2 pick A and 3–7 pick B.
		var elem = new Element{ rate = SumRate, value = value };
		elements.Add(elem);
	}

	/// <summary>
	/// 他のテーブルをマージする
	/// </summary>
	public void Merge(RateTable<T> table)
	{
		foreach(var e in table.elements) {
			elements.Add( new Element{
				rate = e.rate + SumRate,
				value = e.value,
			});
		}
		SumRate += table.SumRate;
	}

	public int Count => elements.Count;

	/// <summary>
	/// ランダムで値を取得する。
	/// 値が無ければnullを返却する。
	/// </summary>
	public T? Random(int? rate = null)
	{
		int r = rate ?? Util.Rand(0, SumRate);
		var ele = elements.Find( e => e.rate > r );
		// Null when the table is empty or the roll is SumRate or more.
		if(ele == null) {
			return null;
		}
		return ele.value;
	}

	/// <summary>
	/// ランダムで取得し、値を破棄する。
	/// 値が無ければnullを返却する。
	/// </summary>
	public T? RandomPop(int? rate = null)
	{
		int r = rate ?? Util.Rand(0, SumRate);
		int index = elements.FindIndex( e => e.rate > r );
		if(index < 0) {
			return null;
		}

		var ele = elements[index];
		elements.RemoveAt(index);

		// step is the removed element's own weight; removing A from [3,8] leaves B at 5 and
		// SumRate 5.
		int step = ele.rate - (index>0 ? elements[index-1].rate : 0);
		for(int i=index;i<elements.Count;i++) {
			elements[i].rate -= step;
		}
		SumRate -= step;

		return ele.value;
	}

	public void Dump()
	{
		int prev = 0;
		string output = "";
		foreach(var ele in elements) {
			// Each element's share of SumRate as a percentage; [3,8] prints 37.5 and 62.5.
			float x = 100.0f * (ele.rate - prev) / SumRate;
			output += x.ToString("F1") + string.Format( ":{0}\n", ele.value );
			prev = ele.rate;
		}
		Debug.Log( output + string.Format( "{0}", SumRate ) );
	}
}
