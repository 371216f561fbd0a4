// Stand-in of the Unity engine for this build (not Unity's code): RectTransform layout values and RectTransformUtility.
namespace UnityEngine
{
    // anchoredPosition is kept as the local x/y position (anchors are taken to sit at the parent's pivot).
    public partial class RectTransform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 anchoredPosition
        {
            get { var p = localPosition; return new Vector2(p.x, p.y); }
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        Vector2 ParentSize => parent is RectTransform p ? p.rect.size : Vector2.zero;

        public Rect rect
        {
            get
            {
                var ps = ParentSize;
                float w = sizeDelta.x + ps.x * (anchorMax.x - anchorMin.x);
                float h = sizeDelta.y + ps.y * (anchorMax.y - anchorMin.y);
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }

        public Vector2 offsetMin => new Vector2(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y);
        public Vector2 offsetMax => new Vector2(anchoredPosition.x + sizeDelta.x * (1 - pivot.x), anchoredPosition.y + sizeDelta.y * (1 - pivot.y));

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var ps = ParentSize;
            var d = sizeDelta;
            if (axis == Axis.Horizontal) d.x = size - ps.x * (anchorMax.x - anchorMin.x);
            else d.y = size - ps.y * (anchorMax.y - anchorMin.y);
            sizeDelta = d;
        }

        // Corners from bottom-left, clockwise; rotation and scale are not applied.
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            var p = position;
            fourCornersArray[0] = new Vector3(p.x + r.xMin, p.y + r.yMin, p.z);
            fourCornersArray[1] = new Vector3(p.x + r.xMin, p.y + r.yMax, p.z);
            fourCornersArray[2] = new Vector3(p.x + r.xMax, p.y + r.yMax, p.z);
            fourCornersArray[3] = new Vector3(p.x + r.xMax, p.y + r.yMin, p.z);
        }
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            var s = cam != null ? cam.WorldToScreenPoint(worldPoint) : worldPoint;
            return new Vector2(s.x, s.y);
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            var w = cam != null ? cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0)) : new Vector3(screenPoint.x, screenPoint.y, 0);
            var p = rect.position;
            localPoint = new Vector2(w.x - p.x, w.y - p.y);
            // This always returns true and ignores the rectangle's rotation and scale; Unity
            // returns false when the screen ray misses the rectangle's plane.
            return true;
        }
    }
}
