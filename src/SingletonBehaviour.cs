/// <summary>
/// 継承元がMonoでないシングルトン _impl.
/// ！注意！
/// リフレクションを使った生成になるので、コンストラクタに引数を追加するとダメだよ
/// </summary>
public class SingletonBehaviour<T> where T : SingletonBehaviour<T>, new()
{
	public static T Instance => instance;

	/// <summary>
	/// Created on first access to the type, whether or not the instance is used. Subclasses need a
	/// parameterless constructor.
	/// </summary>
	protected static T instance = new T();
}
