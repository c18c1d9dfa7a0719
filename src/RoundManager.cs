/*
 * Decides each round's dice and its outcome. GetThisRoundDices rolls random dice lists, PlayerWin
 * pays coins and EnemyWin costs a life. Each waits roundEndDeley seconds before either loading the
 * win or loss scene or resetting the table through EndRound for the next round.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Assets.Scripts;

public class RoundManager : MonoBehaviour
{
    public static RoundManager instance;
    public event Action startNewRound;
    public float roundEndDeley;

    public Animator canvasAnim;

    public PlayerCoins coins;
    public PlayerHealth health;

    [Header("Sound")]
    public AudioData playerWin;
    public AudioData enemyWin;

    public GameObject nextRoundButton;

    void Awake()
    {
        instance = this;
    }

    public void GetThisRoundDices(out List<DiceType> player, out List<DiceType> enemy)
    {
        // Upper bounds are exclusive: the player gets 1 to 4 dice and the enemy 2 to 5, each with
        // one of six types, 0 to 5.
        var player_number = UnityEngine.Random.Range(1,5);
        var enemy_number = UnityEngine.Random.Range(2,6);
        player = new List<DiceType>();
        enemy = new List<DiceType>();
        for (int i = 0; i < player_number; i++)
        {
            player.Add((DiceType)UnityEngine.Random.Range(0,6));
        }

        for (int i = 0; i < enemy_number; i++)
        {
            enemy.Add((DiceType)UnityEngine.Random.Range(0,6));
        }
    }


    /// <summary>
    /// Returns the camera, clears the thrown dice and score queues, zeroes and redraws both scores
    /// and frees the camera, then shows the next-round button after 200 ms.
    /// </summary>
    public async void EndRound()
    {
        await CameraManager.instance.MoveToDefaultCamera();
        ThrowDiceManager.instance.ClearAllDices();
        ScoreCountManager.instance.ClearDiceQueues();
        ScoreCountManager.instance.currentEnemyScore = 0;
        ScoreCountManager.instance.currentPlayerScore = 0;
        ScoreCountManager.instance.ShowScore();
        CameraMovement.instance.isMoveable = true;
        await UniTask.Delay(200);
        nextRoundButton.SetActive(true);
    }
    
    public async void PlayerWin(int score)
    {
        coins.AddScore(score);
        canvasAnim.SetTrigger("PlayerWin");
        AudioManager.instance.PlayOneShoot(playerWin);
        await UniTask.Delay((int)(roundEndDeley * 1000));
        // Once the debt is covered, it waits 3 seconds more and loads scene 3.
        if(coins.IsPlayerWin())
        {
            await UniTask.Delay(3000);
            PlayerSurvived();
        }
        else
        {
            EndRound();
        }
    }
    public async void EnemyWin()
    {
        health.TakeDamage();
        canvasAnim.SetTrigger("EnemyWin");
        AudioManager.instance.PlayOneShoot(enemyWin);
        await UniTask.Delay((int)(roundEndDeley * 1000));
        // With no lives left, it waits 3 seconds more and loads scene 2.
        if(!health.isPlayerAlive())
        {
            await UniTask.Delay(3000);
            PlayerDied();
        }
        else
        {
             EndRound();
        }        
    }

    private void PlayerDied()
    {
        // Setting isGameOver first makes any later StartNewRound return at once.
        GameManager.instance.isGameOver = true;
        SceneManager.LoadScene(2);
    }
    private void PlayerSurvived()
    {
        GameManager.instance.isGameOver = true;
        SceneManager.LoadScene(3);
    }
}
