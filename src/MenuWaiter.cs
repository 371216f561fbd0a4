/*
 * Lets a coroutine wait until a given menu's scene unloads. The constructor subscribes to scene
 * unloads, the handler sets the flag when the unloaded scene's name equals menu.ToString(), and
 * Wait unsubscribes after that.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

class MenuWaiter
{
    private FluffyMenu menu;
    private bool closed;

    public MenuWaiter(FluffyMenu menu)
    {
        this.menu = menu;
        this.closed = false;

        SceneManager.sceneUnloaded += OnSceneUnloaded;
    }

    public IEnumerator Wait()
    {
        yield return new WaitUntil(() => closed);

        SceneManager.sceneUnloaded -= OnSceneUnloaded;
    }

    void OnSceneUnloaded(Scene scene)
    {
        if (scene.name == menu.ToString())
        {
            closed = true;
        }
    }
}
