// Stand-in of the Unity engine for this build (not Unity's code): Canvas, CanvasGroup, CanvasRenderer.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public static void ForceUpdateCanvases() { }
    }

    // Alpha and interactable for a UI subtree; Selectable.IsInteractable reads interactable.
    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
    }

    public class CanvasRenderer : Component
    {
        public bool cull { get; set; }
    }
}
