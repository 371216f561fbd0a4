/*
 * Opens scenes additively as stacked overlays and restores the scene beneath when one closes. Pop
 * captures the caller's context, loads and activates the overlay scene, and hands the context to
 * the Overlay found there. It then disables the caller, its EventSystem and its overlay canvases.
 * Each Overlay pushes itself on a static stack in Start, and only the top one reacts to Cancel.
 * Closing unloads the scene; OnDestroy then pops the stack and calls Resume.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Overlay : MonoBehaviour
{
	public static bool IsLoading { get; private set; } = false;

	/// <summary>
	/// Snapshot taken before loading: the first EventSystem on a root object with its selection,
	/// plus every screen-space-overlay canvas under any root.
	/// </summary>
	private class PrevContext
	{
		private readonly MonoBehaviour callerScript;
		private Scene prevScene;
		private readonly UnityEngine.EventSystems.EventSystem prevSystem;
		private readonly GameObject prevSelected;
		private readonly List<Canvas> overlayCanvas = new List<Canvas>();

		public PrevContext(MonoBehaviour caller)
		{
			callerScript = caller;
			prevScene = callerScript.gameObject.scene;

			foreach(var o in prevScene.GetRootGameObjects()) {
				if( prevSystem == null ) {
					if( o.TryGetComponent(out UnityEngine.EventSystems.EventSystem system) ) {
						prevSystem = system;
						prevSelected = prevSystem.currentSelectedGameObject;
					}
				}
				var objects = o.GetComponentsInChildren<Canvas>();
				var overlays = System.Array.FindAll(objects, c => c.renderMode == RenderMode.ScreenSpaceOverlay);
				overlayCanvas.AddRange(overlays);
			}
		}

		public void Stop()
		{
			callerScript.enabled = false;
			if(prevSystem != null) {
				prevSystem.enabled = false;
			}
			overlayCanvas.ForEach(c => c.enabled = false);
		}

		public void Resume()
		{
			foreach(var canvas in overlayCanvas) {
				// Objects destroyed while the overlay was open are skipped.
				if(canvas == null){ continue; }
				canvas.enabled = true;
			}
			if(callerScript != null) {
				callerScript.enabled = true;
			}

			if(prevSystem != null) {
				prevSystem.enabled = true;
				// Restores the selection saved at construction, so focus returns to where it was.
				prevSystem.SetSelectedGameObject(prevSelected);
			}

			// Only a loaded scene can be made active.
			if(prevScene.isLoaded) {
				SceneManager.SetActiveScene(prevScene);
			}
		}
	}

	private static Stack<Overlay> overlays = new Stack<Overlay>();

	private string sceneName;
	private PrevContext prev;

	public interface IBlockCancelDelegate
	{
		bool IsOverlayCancellable { get; }
	}

	[SerializeField]
	private GameObject blockCancelDelegate;

	/// <summary>
	/// Cancel is allowed when there is no delegate object or none of its MonoBehaviours implements
	/// IBlockCancelDelegate; otherwise the first implementer decides.
	/// </summary>
	private bool IsCancellable {
		get {
			if(blockCancelDelegate == null) {
				return true;
			}

			var delegater = blockCancelDelegate.GetComponents<MonoBehaviour>();
			foreach(var mono in delegater){
				if( mono is IBlockCancelDelegate blocker ) {
					return blocker.IsOverlayCancellable;
				}
			}
			return true;
		}
	}

	public static IEnumerator Pop(string sceneName, MonoBehaviour caller)
	{
		IsLoading = true;

		var prev = new PrevContext(caller);
		yield return SceneManager.LoadSceneAsync(sceneName ,LoadSceneMode.Additive);

		var scene = SceneManager.GetSceneByName(sceneName);
		SceneManager.SetActiveScene(scene);
		foreach(var o in scene.GetRootGameObjects()) {
			var overlay = o.GetComponentInChildren<Overlay>();
			if(overlay != null){
				overlay.prev = prev;
				overlay.sceneName = sceneName;
				// Stop runs once per root holding an Overlay; with no Overlay in the new scene,
				// nothing is stopped or kept.
				prev.Stop();
			}
		}

		IsLoading = false;
	}

	public static void CloseInvolvedOverlay(GameObject obj)
	{
		var c = obj.GetComponentInParent<Canvas>();
		var o = c.GetComponentInChildren<Overlay>();
		o.CloseOverlay();
	}

	private void Start()
	{
		var cam = GetComponentInChildren<Camera>();
		// The overlay's own camera stays on only when there is no main camera and no other overlay
		// is open.
		if (Camera.main != null || overlays.Count > 0)
		{
			cam.gameObject.SetActive(false);
		}

		overlays.Push(this);

		// Sound effects are muted from Start until this object's first LateUpdate.
		SoundPlayer.MuteSE = true;
	}

	private void LateUpdate()
	{
		if( SoundPlayer.MuteSE ) {
			SoundPlayer.MuteSE = false;
		}
	}

	private void FixedUpdate()
	{
		// Only the top overlay listens for Cancel, so each press closes one layer.
		if( overlays.Peek() == this && IsCancellable && FluffyInput.IsDown(CButton.Cancel) ) {
			SoundPlayer.Ring(SE.cancel);
			CloseOverlay();
		}
	}

	public void CloseOverlay()
	{
		var ope = SceneManager.UnloadSceneAsync(sceneName);
		// UnloadSceneAsync returns null when the scene cannot be unloaded, and that case is
		// logged.
		if(ope != null) {
			StartCoroutine( new WaitUntil( () => ope.isDone ) );
		} else {
			Debug.Log($"[{sceneName}] scene is unloaded");
		}
	}

	private void OnDestroy()
	{
		Scene scene = gameObject.scene;

		var parent = scene.GetRootGameObjects();
		foreach(var obj in parent) {
			if(obj.TryGetComponent(out UnityEngine.EventSystems.EventSystem system)) {
				// The overlay's EventSystems are disabled before Resume re-enables the previous
				// one.
				system.enabled = false;
			}
		}

		// Pops the top regardless of which overlay is closing, so overlays must close in reverse
		// order of opening.
		overlays.Pop();

		// 先に上げたシーンに移動して、
		if( prev != null ) {
			prev.Resume();
		}
	}
}
