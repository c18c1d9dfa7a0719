/// <summary>
/// In this order: RoundManager casts 0..5 to it, and the dice prefabs are indexed with it.
/// </summary>
public enum DiceType
{
    D4,
    D6,
    D8,
    D10,
    D12,
    D20
}
