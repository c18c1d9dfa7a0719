// Stand-in for Unity's UI, EventSystems and SceneManagement: canvases, images, texts and buttons, a
// small event system that sends pointer and drag events to what the scene's raycasters hit, and
// scene loading through the scenes the host registers. Not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
        public Canvas rootCanvas => this;
    }

    /// <summary>The rect of a UI object, in the space of its transform.</summary>
    public class RectTransform : Component { public Rect rect; }

    public static class RectTransformUtility
    {
        /// <summary>Screen points are the canvas's own space, as on an overlay canvas.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.transform.InverseTransformPoint(screenPoint);
            return true;
        }
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        readonly List<Action> listeners = new();
        public void AddListener(Action call) => listeners.Add(call);
        public void Invoke() => listeners.ForEach(l => l());
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => GetComponent<RectTransform>();
        public Canvas canvas
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                    if (t.gameObject.TryGetComponent(out Canvas c)) return c;
                return null;
            }
        }
    }

    public class RawImage : Graphic { public Rect uvRect = new(0, 0, 1, 1); }
    public class Text : Graphic { public string text; }

    public class Button : Behaviour
    {
        public bool interactable = true;
        public readonly Events.UnityEvent onClick = new();
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { public Vector2 position; }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public BaseRaycaster module;
        public float distance;
        public Vector3 worldPosition, worldNormal;
        public Vector2 screenPosition;
        public int index, sortingLayer, sortingOrder;
    }

    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }

    public abstract class BaseRaycaster : MonoBehaviour
    {
        protected virtual void Awake() { }
        public abstract Camera eventCamera { get; }
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
    }

    /// <summary>
    /// Each frame: the nearest hit of the scene's raycasters under the pointer gets enter and exit;
    /// the one pressed gets begin-drag once the pointer moves, drag while it moves, end-drag on release.
    /// </summary>
    public class EventSystem : MonoBehaviour
    {
        GameObject hovered, pressed;
        bool held, dragging;
        Vector2 pressedAt, last;

        void Update()
        {
            var e = new PointerEventData { position = Input.mousePosition };
            var results = new List<RaycastResult>();
            Engine.All<BaseRaycaster>().ForEach(r => r.Raycast(e, results));
            var hit = results.OrderBy(r => r.distance).FirstOrDefault().gameObject;
            if (hit != hovered)
            {
                Send<IPointerExitHandler>(hovered, h => h.OnPointerExit(e));
                hovered = hit;
                Send<IPointerEnterHandler>(hovered, h => h.OnPointerEnter(e));
            }
            if (Input.mouseHeld && !held) (pressed, pressedAt) = (hit, e.position);
            if (Input.mouseHeld && pressed != null && !dragging && !e.position.Equals(pressedAt))
            {
                dragging = true;
                Send<IBeginDragHandler>(pressed, h => h.OnBeginDrag(e));
            }
            else if (dragging && !e.position.Equals(last)) Send<IDragHandler>(pressed, h => h.OnDrag(e));
            if (!Input.mouseHeld && dragging)
            {
                dragging = false;
                Send<IEndDragHandler>(pressed, h => h.OnEndDrag(e));
            }
            (held, last) = (Input.mouseHeld, e.position);
        }

        static void Send<T>(GameObject target, Action<T> send)
        {
            if (target != null) target.components.OfType<T>().ToList().ForEach(send);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Takes effect at the end of the frame.</summary>
        public static void LoadScene(int sceneBuildIndex) => Engine.nextScene = sceneBuildIndex;
    }
}
