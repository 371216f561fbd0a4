/*
 * Keeps one instance per MonoBehaviour type. Instance looks up an existing object, including
 * inactive ones, on first use and logs a warning if none exists. Awake keeps the first instance
 * and destroys the GameObject of any later duplicate.
 */
using UnityEngine;

public class SingletonMonoBehaviour<T> : MonoBehaviour
	where T : SingletonMonoBehaviour<T>
{
	protected static T instance;

	public static T Instance
	{
		get{
			if (instance == null)
			{
				instance = (T)FindAnyObjectByType(typeof(T), FindObjectsInactive.Include);

				if (instance == null)
				{
					Debug.LogWarning( typeof(T) + " is nothing" );
				}
			}

			return instance;
		}
	}

	protected virtual void Awake()
	{
		CheckInstance();
	}

	private bool CheckInstance()
	{
		if (instance == null)
		{
			instance = (T)this;
			return true;
		}
		else if (Instance == this)
		{
			return true;
		}

		// Destroys the whole GameObject, not just this component.
		Destroy(this.gameObject);
		return false;
	}
}
