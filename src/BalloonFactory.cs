/*
 * Hands out pooled balloons: PopVoice sets one up for an owner and returns its Show coroutine for
 * the caller to run, and CloseAll closes every balloon still active.
 */
using System.Collections;
using UnityEngine;

public class BalloonFactory : SingletonMonoBehaviour<BalloonFactory>
{
  [SerializeField] Balloon balloon = null;

  ComponentPool<Balloon> pool = new ComponentPool<Balloon>();

  public IEnumerator PopVoice(Balloon.IOwner owner, params string[] messages)
  {
    var bal = pool.Get(balloon, transform);
    bal.SetMessage(owner, messages);
    return bal.Show();
  }

  public void CloseAll()
  {
    pool.ForEach(b =>
    {
      if (b.gameObject.activeSelf) b.Close();
    });
  }
}
