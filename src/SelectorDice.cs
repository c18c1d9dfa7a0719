using UnityEngine;

/// <summary>
/// A die shown during selection, where a hand card is dropped.
/// </summary>
public class SelectorDice : MonoBehaviour
{
    public bool isActive;
    public CardEffect currentCardEffect;
    public MeshRenderer body;
    public Material playerMaterial;
    public Material enemyMaterial;

    public bool IsPlayer { get; private set; }

    public void SetMaterial(bool isPlayer)
    {
        IsPlayer = isPlayer;
        body.material = isPlayer ? playerMaterial : enemyMaterial;
    }

    /// <summary>
    /// Refused while the die is still appearing or when the card would unbalance the sides.
    /// </summary>
    public bool SetCardEffect(CardEffect effect)
    {
        if (!isActive || !DiceSelectionManager.instance.IsAllowed(IsPlayer)) return false;
        currentCardEffect = effect;
        DiceSelectionManager.instance.AddCardTo(IsPlayer);
        return true;
    }
}
