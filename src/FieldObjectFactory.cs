/*
 * Spawns a sprite object for a FieldObject value as a child of this singleton. The object's circle
 * collider is disabled, and its sprite is the first entry of an Addressables sprite list whose key
 * is built from the type name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// フィールドに置けるオブジェクトの物理生成
/// </summary>
public class FieldObjectFactory : SingletonMonoBehaviour<FieldObjectFactory>
{
	[SerializeField] private SpriteRenderer prefab;

	public SpriteRenderer Make(FieldObject type, Vector2 pos)
	{
		SpriteRenderer sprite = Instantiate(prefab, transform);
		sprite.name = type.ToString();
		sprite.sprite = GetSprite(type);
		sprite.transform.localPosition = pos;
		if (sprite.TryGetComponent(out CircleCollider2D boxCollider))
		{
			boxCollider.enabled = false;
		}
		return sprite;
	}
	public Sprite GetSprite(FieldObject type)
	{
		string path;
		// 祭壇のキーはスプライトが被ってるので別アトラスから
		if (type == FieldObject.alterKey)
		{
			path = "ui_log";
		}
		else
		{
			path = $"obj_{type}";
		}
		// The load blocks until it finishes, and only the first sprite of the list is used.
		var sprites = Addressables.LoadAssetAsync<IList<Sprite>>(path).WaitForCompletion();
		return sprites[0];
	}
}
