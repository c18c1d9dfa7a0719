/*
 * Keeps the hand's cards in an ordered list and lays them out as a fan under this transform, where
 * list position sets each card's offset, tilt and depth. Adding or removing a card re-runs the
 * layout, so every card tweens to its new slot. Screen rays go through the render-texture
 * raycaster when one is assigned, otherwise through the camera.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class CardHand : MonoBehaviour
{
    [Header("Input")]
    [SerializeField] RenderTexturePhysicsRaycaster rtRaycaster;

    [Header("Fan")]
    [SerializeField] float maxSpacing = 1.1f;
    [SerializeField] float maxHandWidth = 8f;
    [SerializeField] float maxFanAngle = 12f;
    [SerializeField] float arcDrop = 0.35f;
    [Header("Depth")]
    [SerializeField] float depthStep = 0.02f;
    [SerializeField] float dragDepth = 0.6f;
    [Header("Anim")]
    [SerializeField] float layoutDuration = 0.35f;

    public Assets.Scripts.AudioData cardTakeSound;

    readonly List<CardView> cards = new();

    public float LayoutDuration => layoutDuration;
    public Vector3 DragPlanePoint => transform.TransformPoint(0f, 0f, -dragDepth);
    public bool InputLocked { get; set; }
    public CardView DraggedCard { get; set; }
    public bool IsDragging => DraggedCard != null;
    public Camera Cam => rtRaycaster != null ? rtRaycaster.eventCamera : Camera.main;

    public bool TryScreenPointToRay(Vector2 screenPos, out Ray ray, out bool inside)
    {
        if (rtRaycaster != null)
            return rtRaycaster.TryScreenPointToRay(screenPos, out ray, out inside);
        ray = Cam.ScreenPointToRay(screenPos);
        inside = true;
        return true;
    }
    public int IndexOf(CardView card) => cards.IndexOf(card);
    public void AddCard(CardView card, int index = -1)
    {
        Assets.Scripts.AudioManager.instance.PlayOneShoot(cardTakeSound);
        card.Hand = this;
        card.transform.SetParent(transform, true);
        // An out-of-range index, including the default -1, appends the card at the end.
        if (index < 0 || index > cards.Count)
            index = cards.Count;
        cards.Insert(index, card);
        Relayout();
    }
    public void RemoveCard(CardView card)
    {
        if (!cards.Remove(card))
            return;
        Relayout();
    }
    public async UniTask RemoveAllCards()
    {
        for (int i = 0; i < cards.Count; i++)
        {
            cards[i].transform.DOScale(0, 0.8f);
            Destroy(cards[i].gameObject, 1);
        }
        // Waits for the 0.8 s shrink before clearing the list; each object is destroyed after 1 s.
        await UniTask.Delay(800);
        cards.Clear();
    }

    public void Relayout()
    {
        int n = cards.Count;
        // Spacing shrinks so the fan never exceeds maxHandWidth: with 11 cards, 8/10 = 0.8 is used
        // instead of 1.1.
        float spacing = n > 1 ? Mathf.Min(maxSpacing, maxHandWidth / (n - 1)) : 0f;
        // Curvature grows with the card count and is full from 5 cards on. t runs from -1 to 1
        // across the hand, so the middle card sits highest and untilted. With 3 cards, arcT is
        // 0.5, and the edge cards drop 0.175 and tilt 6 degrees.
        float arcT = Mathf.Clamp01((n - 1) / 4f);
        for (int i = 0; i < n; i++)
        {
            float t = n > 1 ? (float)i / (n - 1) * 2f - 1f : 0f;
            Vector3 local = new((i - (n - 1) * 0.5f) * spacing, -arcDrop * arcT * t * t, -i * depthStep);
            float angle = -t * maxFanAngle * arcT;
            cards[i].MoveTo(local, angle, layoutDuration);
        }
    }
}
