using UnityEngine;
using System;
using System.Threading.Tasks;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public static class AddressablePrefabLoader
{
	/// <summary>
	/// Synchronous load that blocks until the asset arrives. A null key falls back to the component
	/// type name, so the asset's address must match that name.
	/// </summary>
	public static T Load<T>(string key = null, Transform parent = null)
		where T : Component
	{
		if(key == null){
			key = typeof(T).Name;
		}

		var handler = Addressables.LoadAssetAsync<GameObject>(key);
		var obj = handler.WaitForCompletion();

		// With no parent the prefab asset itself is renamed and returned, not a copy.
		if(parent != null) {
			obj = UnityEngine.Object.Instantiate(obj, parent);
		}
		obj.name = key;

		// The handle is kept: releasing it could unload the prefab and its assets while the
		// instance or the returned prefab still uses them.
		return obj.GetComponent<T>();
	}

	/// <summary>
	/// Async variant. It returns null when loading fails instead of throwing.
	/// </summary>
	public static async Task<T> LoadAsync<T>(string key, Transform parent)
		where T : Component
	{
		if(key == null){
			key = typeof(T).Name;
		}

		var handler = Addressables.LoadAssetAsync<GameObject>(key);
		var obj = await handler.Task;

		if( handler.Status != AsyncOperationStatus.Succeeded ) {
			handler.Release();
			return default(T);
		}

		if(parent != null) {
			obj = UnityEngine.Object.Instantiate(obj, parent);
		}
		obj.name = key;

		// The handle is kept, as in Load.
		return obj.GetComponent<T>();
	}
}
