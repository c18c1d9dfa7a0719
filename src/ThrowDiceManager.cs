/*
 * Spawns the thrown dice for both sides from per-type prefabs, gives each die its data, side,
 * forward speed and random spin, and keeps every die so that ClearAllDices can destroy them all.
 * The player's dice are thrown first, from playerThrowPoint.
 */
using System.Collections.Generic;
using UnityEngine;

public class ThrowDiceManager : MonoBehaviour
{
    public static ThrowDiceManager instance;

    public Dice[] dicePrefabs;
    public Transform playerThrowPoint;
    public Transform enemyThrowPoint;
    public float diceSpaceBetween;
    public float throwForce;
    public float maxSpin;

    readonly List<Dice> dices = new();

    void Awake()
    {
        instance = this;
    }

    public void ThrowDices(List<DiceData> player, List<DiceData> enemy)
    {
        Throw(player, playerThrowPoint, true);
        Throw(enemy, enemyThrowPoint, false);
    }

    /// <summary>
    /// Side by side along the point's right, thrown along its forward with a random spin.
    /// </summary>
    void Throw(List<DiceData> datas, Transform point, bool isPlayer)
    {
        for (int i = 0; i < datas.Count; i++)
        {
            // The row is centred on the point along the world x axis, whatever the point's
            // rotation: with 3 dice and spacing 1.5, the offsets are -1.5, 0 and 1.5.
            Vector3 position = point.position + diceSpaceBetween * (i - (datas.Count - 1) * 0.5f) * Vector3.right;
            // Prefabs are indexed by (int)type, so dicePrefabs must be in DiceType order.
            var dice = Instantiate(dicePrefabs[(int)datas[i].type], position, point.rotation);
            dice.Init(datas[i], isPlayer);
            var body = dice.GetComponent<Rigidbody>();
            body.linearVelocity = point.forward * throwForce;
            body.angularVelocity = new Vector3(Random.Range(-maxSpin, maxSpin), Random.Range(-maxSpin, maxSpin), Random.Range(-maxSpin, maxSpin));
            dices.Add(dice);
        }
    }

    public void ClearAllDices()
    {
        dices.ForEach(dice => Destroy(dice.gameObject));
        dices.Clear();
    }
}
