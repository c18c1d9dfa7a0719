/*
 * Deals a list of card types into the hand one by one, spawning each at the deck point after a
 * staggered delay and letting the hand fan it into place. Input is locked from the start of
 * dealing. A DOTween sequence runs alongside and spans one interval per card plus one layout
 * animation; when it ends, input unlocks and the confirm button pops in with an elastic scale.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

public class CardDealer : MonoBehaviour
{
    [SerializeField] CardHand hand;
    [SerializeField] CardView cardPrefab;
    [SerializeField] Transform deckPoint;
    [SerializeField] float dealInterval = 0.15f;
    [SerializeField] float spawnScale = 0.3f;
    [SerializeField] bool dealOnStart = true;
    [SerializeField] GameObject ConfirmButtom;

    public void DealStartingHand(List<CardType> cardList)
    {
        hand.InputLocked = true;
        Sequence sequence = DOTween.Sequence().SetLink(gameObject);
        for (int i = 0; i < cardList.Count; i++)
        {
            // Card i spawns after (i+1) intervals, for example 0.15, 0.30 and 0.45 s for three
            // cards, which matches the sequence's running total.
            DealOne(cardList[i], (i + 1) * dealInterval);
            sequence.AppendInterval(dealInterval);
        }
        sequence.AppendInterval(hand.LayoutDuration);
        sequence.OnComplete(() => { hand.InputLocked = false; ConfirmButtom.SetActive(true); ConfirmButtom.transform.DOScale(1, 1).From(0, true, false).SetEase(Ease.OutElastic); });
    }

    private async void DealOne(CardType cardType, float interfal)
    {
        await UniTask.Delay((int)(interfal * 1000));
        CardView card = Instantiate(cardPrefab, hand.transform);
        card.cardType = cardType;
        card.SetMaterial();
        card.SetDiscription();
        card.transform.position = deckPoint.position;
        card.transform.localRotation = Quaternion.identity;
        // The card starts small and at the deck point; the hand's layout tween then moves it into
        // its slot and scales it to 1.
        card.transform.localScale = Vector3.one * spawnScale;
        hand.AddCard(card);
    }
}
