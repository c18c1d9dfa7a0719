/// <summary>
/// Each effect turns a die's rolled value into a score change on ScoreCountManager for the side
/// named by isPlayer, except the steal effect, which hits the other side. A CardView picks one by
/// card type and passes it to a die. Only the doubling effect looks at the die type.
/// </summary>
public abstract class CardEffect
{
    public abstract void UseEffect(int value, DiceType diceType, bool isPlayer);
}

public class _2XCardEffect : CardEffect
{
    /// <summary>
    /// Doubles the roll, but a die's top face is doubled and negated: a D6 showing 6 adds -12,
    /// while a 5 adds 10.
    /// </summary>
    public override void UseEffect(int value, DiceType diceType, bool isPlayer)
    {
        if (diceType == DiceType.D4 && value == 4)
        {
            ScoreCountManager.instance.AddScore(-value * 2, isPlayer);
            return;
        }
        else if (diceType == DiceType.D6 && value == 6)
        {
            ScoreCountManager.instance.AddScore(-value * 2, isPlayer);
            return;
        }
        else if (diceType == DiceType.D8 && value == 8)
        {
            ScoreCountManager.instance.AddScore(-value * 2, isPlayer);
            return;
        }
        else if (diceType == DiceType.D10 && value == 10)
        {
            ScoreCountManager.instance.AddScore(-value * 2, isPlayer);
            return;
        }
        else if (diceType == DiceType.D12 && value == 12)
        {
            ScoreCountManager.instance.AddScore(-value * 2, isPlayer);
            return;
        }
        else if (diceType == DiceType.D20 && value == 20)
        {
            ScoreCountManager.instance.AddScore(-value * 2, isPlayer);
            return;
        }
        else
        {
            ScoreCountManager.instance.AddScore(value * 2, isPlayer);
        }
    }
}

public class AdditionScoreCardEffect : CardEffect
{
    public override void UseEffect(int value, DiceType diceType, bool isPlayer)
    {
        // Adds a flat 10 on top of the roll, so a 3 scores 13.
        ScoreCountManager.instance.AddScore(value + 10, isPlayer);
    }
}

public class CritDamageCardEffect : CardEffect
{
    public override void UseEffect(int value, DiceType diceType, bool isPlayer)
    {
        // Exactly 1 multiplies the score by 6; any other roll costs one point whatever its value.
        if (value == 1)
        {
            ScoreCountManager.instance.Multiply(6, isPlayer);
            return;
        }
        ScoreCountManager.instance.AddScore(-1, isPlayer);
    }
}

public class DefaultCardEffect : CardEffect
{
    public override void UseEffect(int value, DiceType diceType, bool isPlayer)
    {
        ScoreCountManager.instance.AddScore(value, isPlayer);
    }
}

public class HalfCardEffect : CardEffect
{
    public override void UseEffect(int value, DiceType diceType, bool isPlayer)
    {
        // Even rolls double the score; odd rolls lose a flat 6, so a 3 and a 9 cost the same.
        if (value%2 == 0)
        {
            ScoreCountManager.instance.Multiply(2, isPlayer);
            return;
        }
        ScoreCountManager.instance.AddScore(-6, isPlayer);
    }
}

public class StealCardEffect : CardEffect
{
    public override void UseEffect(int value, DiceType diceType, bool isPlayer)
    {
        // A player's 5 subtracts 5 from the opponent rather than adding to the player.
        ScoreCountManager.instance.AddScore(-value, !isPlayer);
    }
}
