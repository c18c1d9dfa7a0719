/// <summary>
/// Pairs a dice type with the card effect applied when it scores.
/// </summary>
public class DiceData
{
    public DiceType type;
    public CardEffect cardEffect;

    public DiceData(DiceType type, CardEffect cardEffect) 
    {  
        this.type = type;
        this.cardEffect = cardEffect;
    }
}
