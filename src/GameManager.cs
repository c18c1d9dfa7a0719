/*
 * Starts each round, on scene start and on every later StartNewRound call unless the game is over.
 * It bumps the round number, shows the round banner and sound, and locks the camera. It then runs
 * dice selection and, after cardShowDeley seconds, shows the cards.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using Assets.Scripts;
using TMPro;

public class GameManager : MonoBehaviour
{
    public int round;
    public bool isGameOver;
    public float newRoundDelay;
    public float cardShowDeley;
    [Header("References")]
    public Animator canvasAnimator;
    public TextMeshProUGUI currentRound;

    [Header("Sound")]
    public AudioData newRoundAudio;

    public static GameManager instance;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        StartNewRound();
    }
    
    public async void StartNewRound()
    {
        if(isGameOver) return;
        // The count is incremented before the banner, so the first round shows Round 1.
        round++;
        await StartNewRoundAnime();
        CameraMovement.instance.isMoveable = false;
        await DiceSelectionManager.instance.StartDiceSelection();
        await UniTask.Delay((int)(cardShowDeley * 1000));
        CardManager.instance.ShowCards();
    }

    public async UniTask StartNewRoundAnime()
    {
        currentRound.text = $"Round {round}";
        canvasAnimator.SetTrigger("StartRound");
        AudioManager.instance.PlayOneShoot(newRoundAudio);
        await UniTask.Delay((int)(newRoundDelay * 1000));
    }
}
