/*
 * Tracks the player's coin score against a debt. AddScore updates the label, drops coin objects
 * and slides the scale and measurement markers toward the fraction paid.
 */
using UnityEngine;
using DG.Tweening;
using Cysharp.Threading.Tasks;
using TMPro;
using Assets.Scripts;

public class PlayerCoins : MonoBehaviour
{
    public int debt;
    public GameObject coin;
    public Transform scale;
    public Transform measurement;
    public Transform minScalePoint;
    public Transform maxScalePoint;
    public Transform minMeasure;
    public Transform maxMeasure;
    public Transform coinSpawnPoint;
    public TextMeshProUGUI currentCoins;
    public TextMeshProUGUI neededCoins;
    public int coinPerPoint;
    public int playerScore;

    [Header("Sound")]
    public AudioData coinHit;
    void Start()
    {
        neededCoins.text = debt.ToString();
    }

    public void AddScore(int score)
    {
        playerScore += score;
        currentCoins.text = playerScore.ToString();
        SpawnCoins(score);
        MoveScaler();
    }

    private async void SpawnCoins(int score)
    {
        // Integer division: score 25 with coinPerPoint 10 spawns 2 coins, each 50 to 299 ms apart.
        for (int i = 0; i < score / coinPerPoint; i++)
        {
            Instantiate(coin,coinSpawnPoint.position,Quaternion.identity,coinSpawnPoint);
            AudioManager.instance.PlayOneShoot(coinHit);
            await UniTask.Delay(Random.Range(50, 300));
        }
    }

    private void MoveScaler()
    {
        // This is the fraction of the debt paid, and Lerp clamps it: 30 of 120 gives 0.25, and
        // anything above the debt pins the markers at max.
        var pos = (float)playerScore / debt;

        Vector3 neededPosMeasurement = measurement.transform.localPosition;
        neededPosMeasurement.y = Mathf.Lerp(minMeasure.localPosition.y,maxMeasure.localPosition.y,pos);
        // Both markers tween over 3 seconds.
        measurement.transform.DOLocalMove(neededPosMeasurement,3);

        Vector3 neededPosScale = scale.transform.localPosition;
        neededPosScale.y = Mathf.Lerp(minScalePoint.localPosition.y,maxScalePoint.localPosition.y,pos);
        scale.transform.DOLocalMove(neededPosScale,3);
    }

    public bool IsPlayerWin()
    {
        // The player wins once the score reaches the debt.
        if(playerScore >= debt)
        return true;

        return false;
    }
    public bool IsEnoughMoney(int score)
    {
        if(playerScore >= score)
        return true;

        return false;
    }
    /// <summary>
    /// Lowers the score only; the label and markers are left as they were.
    /// </summary>
    public void TakeMoney(int score)
    {
        playerScore -= score;
    }
}
