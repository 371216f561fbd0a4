/*
 * Reuses components within a scene. An inactive instance counts as free: Get returns one, or
 * creates one by copying the given original or the first pooled instance. ClearAll frees every
 * instance by deactivating it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// 特定シーンの中で、GameObjectをプールし使いまわす。
/// シーン終了時にGCによって破棄されるので、そのまま保持する。
/// </summary>
public class ComponentPool<T>
	: IPoolClearable
	where T : Component
{
	private readonly List<T> instances = new List<T>();

	public T Get( T original, Transform parent)
	{
		var obj = instances.Find( f => !f.gameObject.activeSelf );
		if(obj == null) {
			//オリジナル指定が無ければ参照してるやつからコピー
			if(original == null && instances.Count > 0) {
				original = instances[0];
			}
			obj = UnityEngine.Object.Instantiate(original, parent);
			// New instances start inactive, so they still count as free until the caller activates
			// the returned object.
			obj.gameObject.SetActive(false);
			instances.Add(obj);
		}

		return obj;
	}

	public void ClearAll()
	{
		instances.ForEach( f => f.gameObject.SetActive(false) );
	}

	public void Register(T obj)
	{
		obj.gameObject.SetActive(false);
		instances.Add(obj);
	}

	public void ForEach(Action<T> action){
		instances.ForEach(action);
	}
}
