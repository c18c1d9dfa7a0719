/*
 * Builds a random round hand of 0 to 7 card types, each drawn uniformly from CardType, and passes
 * it to the dealer. Hiding waits for the hand's shrink-out to finish.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine;

public class CardManager : MonoBehaviour
{
    public static CardManager instance;

    public CardDealer dealer;
    public CardHand hand;

    List<CardType> currentCardTypes;

    private void Awake()
    {
        instance = this;
    }
    public void ShowCards()
    {
        int cardNumber = Random.Range(0, 8);

        SetRoundCards(cardNumber);

        dealer.DealStartingHand(currentCardTypes);
    }

    void SetRoundCards(int cardNumber)
    {
        currentCardTypes = new List<CardType>();
        for (int i = 0; i < cardNumber; i++)
        {
            // The cast assumes CardType values run contiguously from 0.
            CardType type = (CardType)Random.Range(0, System.Enum.GetValues(typeof(CardType)).Length);
            currentCardTypes.Add(type);
        }
    }

    /// <summary>
    /// The list exists only after ShowCards has run; before that the field is null.
    /// </summary>
    public int GetCardsNumber()
    {
        return currentCardTypes.Count;
    }

    public async UniTask HideCards()
    {
        await hand.RemoveAllCards();
    }
}
