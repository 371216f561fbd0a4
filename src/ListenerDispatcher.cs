/*
 * Keeps listeners through weak references, so registering does not keep them alive. Dispatch
 * methods call only listeners still reachable, in registration order. Registering skips a listener
 * already present by Equals. Collected entries stay in the list until a subclass calls
 * CleanListeners.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// リスナーからの登録/解除を行うためのクラス
/// 
/// 使い方:
///		public class Listener : IFooListener{..}
///		public interface IFooListener{..}
/// 	class Boo
/// 	{
/// 		var dispatcher = new ListenerDispatcher<IFooListener>
/// 		dispatcher.RegisterListener( new Listener() );
/// 		dispatcher.Dispatch( f => f.OnFoo() );
/// 	}
/// </summary>
public class ListenerDispatcher<T>
	where T : class
{
	private List<WeakReference<T>> listeners;
	/// <summary>
	/// The list is created on first access.
	/// </summary>
	private List<WeakReference<T>> Listeners {
		get{
			if(listeners == null) {
				listeners = new List<WeakReference<T>>();
			}
			return listeners;
		}
	}

	/// <summary>
	/// リスナーの登録
	/// </summary>
	public void RegisterListener(T listener)
	{
		// すでに登録済みならスルー
		if( Listeners.Exists( m =>
			{
				if( m.TryGetTarget( out T listenr ) ) {
					return listenr.Equals(listener);
				}
				return false;
			}
		) ) {
			return;
		}

		Listeners.Add(new WeakReference<T>(listener));
	}

	/// <summary>
	/// リスナーの登録解除
	/// </summary>
	public void UnregisterListener(T listener)
	{
		Listeners.RemoveAll( m =>
		   {
			   // Dead references never match, so they are neither removed here nor counted as
			   // duplicates when registering.
			   if( m.TryGetTarget( out T listenr ) ) {
				   return listenr.Equals(listener);
			   }
			   return false;
		   }
		);
	}

	protected void CleanListeners()
	{
		Listeners.RemoveAll( m => !m.TryGetTarget( out _ ) );
	}

	protected void ClearAllListeners()
	{
		Listeners.Clear();
	}

	public void Dispatch(Action<T> action)
	{
		// Actions must not register or unregister on this dispatcher while it iterates, since List
		// enumeration throws when the list changes.
		foreach(var l in Listeners){
			if(l.TryGetTarget(out var listenr)) {
				if(listenr != null) {
					action.Invoke(listenr);
				}
			}
		}
	}

	/// <summary>
	/// Stops at the first listener whose action returns true; false means no live listener
	/// accepted.
	/// </summary>
	public bool DispatchFirst(Func<T, bool> action)
	{
		foreach(var l in Listeners){
			if(l.TryGetTarget(out var listenr)) {
				if(listenr != null) {
					if(action.Invoke(listenr)) {
						return true;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the first live listener that is also a U, reaching a listener through another type
	/// it implements; returns null if none is.
	/// </summary>
	public U FindFirst<U>()
		where U : class
	{
		foreach(var l in Listeners){
			if(l.TryGetTarget(out var listenr)) {
				var ret = listenr as U;
				if(ret != null) {
					return ret;
				}
			}
		}
		return null;
	}
}
