/*
 * Lets pointer events reach 3D objects seen through a RawImage that shows a camera's render
 * texture. The screen point is mapped into the image, then through its uvRect onto renderCamera,
 * and the nearest physics hit is reported to the EventSystem.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RenderTexturePhysicsRaycaster : BaseRaycaster
{
    [SerializeField] LayerMask eventMask = ~0;
    [SerializeField] float maxDistance = 1000f;
    [SerializeField] Camera renderCamera;
    [SerializeField] RawImage display;

    public override Camera eventCamera => renderCamera;

    protected override void Awake()
    {
        base.Awake();
        // Keeps the graphic raycaster from reporting the image itself as the hit.
        if (display != null) display.raycastTarget = false;
    }

    public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
    {
        // Points outside the image produce no result.
        if (!TryScreenPointToRay(eventData.position, out var ray, out var inside) || !inside) return;

        if (!Physics.Raycast(ray, out var hit, maxDistance, eventMask)) return;

        resultAppendList.Add(new RaycastResult
        {
            gameObject = hit.collider.gameObject,
            module = this,
            distance = hit.distance,
            worldPosition = hit.point,
            worldNormal = hit.normal,
            screenPosition = eventData.position,
            index = resultAppendList.Count,
            sortingLayer = 0,
            sortingOrder = 0
        });
    }

    public bool TryScreenPointToRay(Vector2 screenPos, out Ray ray, out bool inside)
    {
        ray = default;
        inside = false;
        if (renderCamera == null || display == null) return false;

        var canvas = display.canvas.rootCanvas;
        // Overlay canvases need a null camera for the rect conversion.
        Camera uiCam = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;

        var rt = display.rectTransform;
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, screenPos, uiCam, out var local))
            return false;

        // 0..1 across the image, clamped at its edge, so inside is read from the rect itself. A ray
        // is still returned with inside false.
        var norm = Rect.PointToNormalized(rt.rect, local);
        inside = rt.rect.Contains(local);

        var uv = display.uvRect;
        // Maps into the texture's visible sub-rect: with uv x 0.5 and width 0.5, norm.x 0.5
        // becomes 0.75.
        norm = new Vector2(uv.x + norm.x * uv.width, uv.y + norm.y * uv.height);

        var p = renderCamera.pixelRect;
        // The point is scaled into the camera's pixelRect before the ray is built.
        ray = renderCamera.ScreenPointToRay(new Vector2(p.x + norm.x * p.width, p.y + norm.y * p.height));
        return true;
    }
}
