/*
 * Drives one card: layout tweens move its root, while hover lifts, turns and scales only the child
 * visual, so the two don't overwrite each other. A drag takes the card out of the hand and tweens
 * it toward the pointer's hit on the hand-plane layer, keeping the grab offset. On release, a
 * pointer ray looks for a die with no effect. If that die accepts the card's effect, the card
 * flies in and shrinks; otherwise it rejoins the hand at its old index.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Collider))]
public class CardView : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [Header("Refs")]
    [SerializeField] Transform visual;

    [Header("Hover")]
    [SerializeField] float hoverLift = 0.9f;
    [SerializeField] float hoverDepth = 0.3f;
    [SerializeField] float hoverScale = 1.25f;
    [SerializeField] float hoverDuration = 0.2f;

    [Header("Drag")]
    [SerializeField] float dragScale = 1.1f;
    [SerializeField] float dragFollowDuration = 0.08f;
    [SerializeField] float dragSettleDuration = 0.15f;

    [Header("Place")]
    [SerializeField] float placeDuration = 0.25f;

    /// <summary>
    /// Indexed by the CardType value, as is discription, so both arrays must follow the enum order.
    /// </summary>
    public Material[] cardMaterial;
    public MeshRenderer visualRenderer;
    public Assets.Scripts.AudioData takeCardSound;
    public Assets.Scripts.AudioData cardHoverSound;
    public Assets.Scripts.AudioData cardApplySound;

    public GameObject[] discription;
    public LayerMask diceMask;

    Collider hitbox;
    Tween layoutTween;
    Tween followTween;
    Tween hoverTween;

    public LayerMask handMask;
    public CardType cardType;
    public CardHand Hand { get; set; }

    /// <summary>
    /// Z tilt from the last layout; hover counter-rotates the visual by it so a lifted card stands
    /// upright.
    /// </summary>
    float restAngle;
    public bool IsHovered { get; private set; }
    /// <summary>
    /// Clearing Hand after the card is applied to a die blocks all further interaction.
    /// </summary>
    bool CanInteract => Hand != null && !Hand.InputLocked;

    bool isDragging;
    int originalIndex;
    /// <summary>
    /// Pointer-to-card offset on the drag plane, so the card does not jump its centre onto the
    /// pointer.
    /// </summary>
    Vector3 grabOffset;

    void Awake() => hitbox = GetComponent<Collider>();
    public void SetMaterial()
    {
        visualRenderer.material = cardMaterial[(int)cardType];
    }
    public void SetDiscription()
    {
        Instantiate(discription[(int)cardType], visual);
    }
    public void MoveTo(Vector3 localPos, float angleZ, float duration)
    {
        restAngle = angleZ;
        layoutTween.Kill();
        layoutTween = DOTween.Sequence()
            .Join(transform.DOLocalMove(localPos, duration).SetEase(Ease.OutCubic))
            .Join(transform.DOLocalRotateQuaternion(Quaternion.Euler(0, 0, angleZ), duration).SetEase(Ease.OutCubic))
            .Join(transform.DOScale(1f, duration).SetEase(Ease.OutCubic))
            .SetLink(gameObject);

        // restAngle may have changed, so a hovered card's lift is recomputed.
        if (IsHovered)
            ApplyHover(liftNow: true);
    }

    public void OnPointerEnter(PointerEventData e)
    {
        // Hover is ignored while dealing locks input or while any card is being dragged.
        if (!CanInteract || Hand.IsDragging) 
            return;
        IsHovered = true;
        ApplyHover(liftNow: true);
    }

    public void OnPointerExit(PointerEventData e)
    {
        if (!IsHovered) 
            return;
        IsHovered = false;
        ApplyHover(liftNow: false);
    }

    void ApplyHover(bool liftNow)
    {
        Assets.Scripts.AudioManager.instance.PlayOneShoot(cardHoverSound);
        hoverTween.Kill();
        if (liftNow)
        {
            Quaternion upright = Quaternion.Euler(0f, 180f, -restAngle);
            // The lift follows the counter-rotated up axis and is then pulled back by hoverDepth.
            Vector3 liftedLocal = upright * (Vector3.up * hoverLift) + Vector3.back * hoverDepth;
            hoverTween = DOTween.Sequence()
                .Join(visual.DOLocalMove(liftedLocal, hoverDuration).SetEase(Ease.OutBack))
                .Join(visual.DOLocalRotateQuaternion(upright, hoverDuration).SetEase(Ease.OutCubic))
                .Join(visual.DOScale(hoverScale, hoverDuration).SetEase(Ease.OutBack))
                .SetLink(gameObject);
        }
        else
        {
            hoverTween = DOTween.Sequence()
                .Join(visual.DOLocalMove(Vector3.zero, hoverDuration).SetEase(Ease.OutCubic))
                .Join(visual.DOLocalRotateQuaternion(Quaternion.identity, hoverDuration).SetEase(Ease.OutCubic))
                .Join(visual.DOScale(1f, hoverDuration).SetEase(Ease.OutCubic))
                .SetLink(gameObject);
        }
    }

    public void OnBeginDrag(PointerEventData e)
    {
        if (!CanInteract || Hand.IsDragging)
            return;
        Assets.Scripts.AudioManager.instance.PlayOneShoot(takeCardSound);
        isDragging = true;
        Hand.DraggedCard = this;
        IsHovered = false;
        // IsHovered is cleared first, so a later pointer exit returns early; the visual is reset
        // here instead.
        ApplyHover(false);

        originalIndex = Hand.IndexOf(this);
        // Removing the card relayouts the rest, which closes the gap it left.
        Hand.RemoveCard(this);

        hitbox.enabled = false;

        grabOffset = Vector3.zero;
        Camera cam = Hand.Cam;
        // The card's own position is cast through the screen onto the same plane, so both points
        // lie on one surface. If either cast misses, the offset stays zero.
        if (TryGetPointerOnDragPlane(e, out Vector3 pointerOnPlane) &&
            RayOnDragPlane(cam.ScreenPointToRay(cam.WorldToScreenPoint(transform.position)), out Vector3 cardPointOnPlane))
            grabOffset = cardPointOnPlane - pointerOnPlane;

        layoutTween.Kill();
        layoutTween = DOTween.Sequence()
            .Join(transform.DOLocalRotateQuaternion(Quaternion.identity, dragSettleDuration).SetEase(Ease.OutCubic))
            .Join(transform.DOScale(dragScale, dragSettleDuration).SetEase(Ease.OutBack))
            .SetLink(gameObject);
    }

    public void OnDrag(PointerEventData e)
    {
        if (!isDragging) return;
        if (!TryGetPointerOnDragPlane(e, out Vector3 point)) return;
        followTween.Kill();
        // Each event restarts a short tween toward the pointer instead of snapping the card there.
        followTween = transform.DOMove(point + grabOffset, dragFollowDuration).SetEase(Ease.OutQuad).SetLink(gameObject);
    }

    public void OnEndDrag(PointerEventData e)
    {
        if (!isDragging) 
            return;
        isDragging = false;
        Hand.DraggedCard = null;

        followTween.Kill();

        CardEffect effect = CreateCardEffect(cardType);
        // A die that refuses the effect also sends the card back.
        if (CheckDice(e, out SelectorDice selectedDice) && selectedDice.SetCardEffect(effect))
        {
            ApplyCardToDiceAnime(selectedDice.transform);
            Assets.Scripts.AudioManager.instance.PlayOneShoot(cardApplySound);
        }
        else
        {
            hitbox.enabled = true;
            // The collider, off since the drag began, is restored only on this path.
            Hand.AddCard(this, originalIndex);
        }
    }

    CardEffect CreateCardEffect(CardType cardType)
    {
        // Any type without its own branch falls back to adding the roll as is.
        if (cardType == CardType.MegaCrit)
        {
            return new _2XCardEffect();
        }
        else if (cardType == CardType.AdditionScore)
        {
            return new AdditionScoreCardEffect();
        }
        else if (cardType == CardType.CritDamage)
        {
            return new CritDamageCardEffect();
        }
        else if (cardType == CardType.HalfCard)
        {
            return new HalfCardEffect();
        }
        else if (cardType == CardType.StealCard)
        {
            return new StealCardEffect();
        }
        else
        {
            return new DefaultCardEffect();
        }
    }

    bool CheckDice(PointerEventData e, out SelectorDice selectedDice)
    {
        selectedDice = null;
        // Drops outside the render-texture view count as misses.
        if (!Hand.TryScreenPointToRay(e.position, out Ray sceneRay, out bool inside) || !inside)
            return false;

        // A die that already holds an effect is rejected here.
        if (Physics.Raycast(sceneRay, out RaycastHit sceneHit, Mathf.Infinity, diceMask) &&
                sceneHit.collider != null &&
                sceneHit.collider.gameObject.TryGetComponent(out SelectorDice hitDice) &&
                hitDice.currentCardEffect == null)
        {
            selectedDice = hitDice;
            return true;
        }
        return false;
    }

    public void ApplyCardToDiceAnime(Transform target)
    {
        followTween.Kill();
        layoutTween.Kill();
        Hand = null;
        transform.DOMove(target.position, placeDuration);
        transform.DOScale(Vector3.zero, placeDuration);
    }

    bool TryGetPointerOnDragPlane(PointerEventData e, out Vector3 point)
    {
        point = default;
        // The inside flag is discarded here, whereas CheckDice rejects points outside the view.
        return Hand.TryScreenPointToRay(e.position, out Ray ray, out _) &&
               RayOnDragPlane(ray, out point);
    }

    bool RayOnDragPlane(Ray ray, out Vector3 point)
    {
        if (Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, handMask))
        {
            point = hit.point;
            return true;
        }
        point = default;
        return false;
    }
}
