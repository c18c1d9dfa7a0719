/// <summary>
/// In the order of CardView.CreateCardEffect, Dice.cardEffectMaterial and the card's materials and
/// descriptions.
/// </summary>
public enum CardType
{
    MegaCrit,
    AdditionScore,
    CritDamage,
    HalfCard,
    StealCard
}
