/*
 * Keeps both sides' running scores for a round and decides the winner once every thrown die has
 * stopped. SetDice queues each stopped die by side; when both queues reach rollingPlayerDices and
 * rollingEnemyDices, which must be set before the dice stop, CountScore activates the dice one by
 * one, shows the scores after each, and reports the result to RoundManager. ClearDiceQueues
 * empties the queues between rounds.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;

public class ScoreCountManager : MonoBehaviour
{
    public static ScoreCountManager instance;

    public int currentPlayerScore;
    public int currentEnemyScore;
    public int rollingPlayerDices;
    public int rollingEnemyDices;
    public float countDelay;

    public TextMeshProUGUI playerScoreText;
    public TextMeshProUGUI enemyScoreText;

    readonly Queue<Dice> playerDices = new();
    readonly Queue<Dice> enemyDices = new();

    void Awake()
    {
        instance = this;
    }

    public void AddScore(int score, bool isPlayer)
    {
        if (isPlayer) currentPlayerScore += score;
        else currentEnemyScore += score;
    }

    public void Multiply(int multiplier, bool isPlayer)
    {
        if (isPlayer) currentPlayerScore *= multiplier;
        else currentEnemyScore *= multiplier;
    }

    public void ShowScore()
    {
        playerScoreText.text = currentPlayerScore.ToString();
        enemyScoreText.text = currentEnemyScore.ToString();
    }

    /// <summary>
    /// Counting starts once every thrown die of both sides has stopped.
    /// </summary>
    public void SetDice(Dice dice)
    {
        (dice.isPlayers ? playerDices : enemyDices).Enqueue(dice);
        // The test uses ==, so a die queued beyond the expected count does not start a second
        // count.
        if (playerDices.Count == rollingPlayerDices && enemyDices.Count == rollingEnemyDices)
            CountScore();
    }

    /// <summary>
    /// Player's dice first, countDelay seconds apart. A tie goes to the enemy.
    /// </summary>
    async void CountScore()
    {
        foreach (var dices in new[] { playerDices, enemyDices })
            while (dices.Count > 0)
            {
                dices.Dequeue().ActiveDice();
                ShowScore();
                // countDelay is in seconds; 0.5 gives a 500 ms pause.
                await UniTask.Delay((int)(countDelay * 1000));
            }

        if (currentPlayerScore > currentEnemyScore)
            RoundManager.instance.PlayerWin(currentPlayerScore);
        else
            RoundManager.instance.EnemyWin();
    }

    public void ClearDiceQueues()
    {
        playerDices.Clear();
        enemyDices.Clear();
    }
}
