/*
 * Runs the dice selection phase of a round. StartDiceSelection asks RoundManager for this round's
 * dice types. ShowDices then spawns a selector die for each, player row first and enemy row
 * second, animating them in one after another and enabling them all at the end. Card counts per
 * side gate the confirm button. ConfirmSelectedDices turns the selectors' chosen effects into
 * DiceData and reports the counts to ScoreCountManager. It then hides the selectors and cards,
 * moves the camera and hands both lists to ThrowDiceManager.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts;

public class DiceSelectionManager : MonoBehaviour
{
    public static DiceSelectionManager instance;
    public GameObject[] dicePrefabs;
    public Transform enemyDicePoint;
    public Transform playerDicePoint;
    public float diceSpaceBetween;
    public float diceAppearTime;
    public float diceRotateTime;
    public float diceRotateForce;
    public float diceQueueDeley;

    public int enemyCardsNumber = 0;
    public int playerCardsNumber = 0;
    public Button ConfirmButton;
    public Text ConfirmButtonText;

    [Header("Sound")]
    public AudioData diceAppear;

    List<DiceType> currentPlayerDices;
    List<DiceType> currentEnemyDices;
    List<SelectorDice> playerSelector;
    List<SelectorDice> enemySelector;
    void Awake()
    {
        instance = this;
    }

    public async UniTask StartDiceSelection()
    {
        RoundManager.instance.GetThisRoundDices(out var player, out var enemy);
        currentEnemyDices = enemy;
        currentPlayerDices = player;
        enemyCardsNumber = 0;
        playerCardsNumber = 0; 
        await ShowDices();
    }

    public async void ConfirmSelectedDices()
    {

        // Must run before HideDices, which nulls both selector lists.
        var playerReadyDice = MakeReadyDices(currentPlayerDices, playerSelector);
        var enemyReadyDice = MakeReadyDices(currentEnemyDices, enemySelector);
        ScoreCountManager.instance.rollingPlayerDices = playerReadyDice.Count;
        ScoreCountManager.instance.rollingEnemyDices = enemyReadyDice.Count;

        await HideDices();
        // Each step is awaited, so the throw starts only after the cards are hidden and the camera
        // has moved.
        await UniTask.Delay(600);
        await CardManager.instance.HideCards();
        await CameraManager.instance.MoveToDiceCamera();
        ThrowDiceManager.instance.ThrowDices(playerReadyDice, enemyReadyDice);
    }

    private List<DiceData> MakeReadyDices(List<DiceType> diceTypes, List<SelectorDice> selectors)
    {
        List<DiceData> res = new List<DiceData>();
        for (int i = 0; i < diceTypes.Count; i++)
        {
            // Relies on selectors matching diceTypes by index and length; a die with no chosen
            // effect gets a DefaultCardEffect.
            var effect = selectors[i].currentCardEffect != null ? selectors[i].currentCardEffect : new DefaultCardEffect();
            var data = new DiceData(diceTypes[i], effect);
            res.Add(data);
        }

        return res;
    }

    public async UniTask ShowDices()
    {
        playerSelector = new List<SelectorDice>();
        enemySelector = new List<SelectorDice>();
        for (int i = 0; i < currentPlayerDices.Count; i++)
        {
            // The offset is spacing times (i minus half the count); with 3 dice and spacing 2 the
            // offsets are -3, -1 and 1.
            Vector3 position = playerDicePoint.position + (diceSpaceBetween * i - diceSpaceBetween * currentPlayerDices.Count * 0.5f) * Vector3.right;
            // The DiceType value indexes dicePrefabs, so the prefab order must follow the enum.
            var diceIndex = (int)currentPlayerDices[i];
            var obj = Instantiate(dicePrefabs[diceIndex],position,Quaternion.identity);
            obj.transform.localScale = dicePrefabs[diceIndex].transform.localScale;
            playerSelector.Add(obj.GetComponent<SelectorDice>());
            obj.GetComponent<SelectorDice>().SetMaterial(true);
            // Awaiting here spaces the dice diceQueueDeley seconds apart.
            await DiceApperAnim(obj);
        }

        for (int i = 0; i < currentEnemyDices.Count; i++)
        {
            Vector3 position = enemyDicePoint.position + (diceSpaceBetween * i - diceSpaceBetween * currentEnemyDices.Count * 0.5f) * Vector3.right;
            var diceIndex = (int)currentEnemyDices[i];
            var obj = Instantiate(dicePrefabs[diceIndex],position,Quaternion.identity);
            obj.transform.localScale = dicePrefabs[diceIndex].transform.localScale;
            enemySelector.Add(obj.GetComponent<SelectorDice>());
            obj.GetComponent<SelectorDice>().SetMaterial(false);
            await DiceApperAnim(obj);
        }

        // Selectors stay inactive until every die has appeared.
        ActivateDices();
    }

    private void ActivateDices()
    {
        enemySelector.ForEach(x => x.isActive = true);
        playerSelector.ForEach(x => x.isActive = true);
    }

    private async UniTask DiceApperAnim(GameObject dice)
    {
        AudioManager.instance.PlayOneShoot(diceAppear);
        // Stays inactive while animating; ActivateDices turns it back on.
        dice.GetComponent<SelectorDice>().isActive = false;
        // Scale grows from 0 to 1 and the rotation unwinds from -diceRotateForce degrees about Y;
        // neither tween is awaited.
        dice.transform.DOScale(1,diceAppearTime).From(0).SetEase(Ease.OutBack);
        dice.transform.DORotate(Vector3.zero,diceRotateTime).From(Vector3.down * diceRotateForce).SetEase(Ease.OutBack);
        await UniTask.Delay((int)(diceQueueDeley * 1000));
    }

    public async UniTask HideDices()
    {
        for (int i = 0; i < playerSelector.Count; i++)
        {
            playerSelector[i].transform.DOScale(0,diceAppearTime * 0.6f);
            // The object is destroyed after the full appear time, later than the 0.6 shrink, so
            // the tween finishes first.
            Destroy(playerSelector[i].gameObject,diceAppearTime);
        }

        for (int i = 0; i < enemySelector.Count; i++)
        {
            enemySelector[i].transform.DOScale(0,diceAppearTime * 0.6f);
            Destroy(enemySelector[i].gameObject,diceAppearTime);
        }

        playerSelector = null;
        enemySelector = null;
    }

    public bool IsAllowed(bool isPlayer)
    {
        // These are the counts as they would be after one more card for the given side.
        var playerWill = playerCardsNumber + (isPlayer ? 1 : 0);
        var enemyWill = enemyCardsNumber + (isPlayer ? 0 : 1);

        // Refuses when one side would lead by two: with player 1 and enemy 0, adding to the player
        // gives 2 against 0.
        if(Mathf.Abs(playerWill - enemyWill) >= 2) return false;
        // Also refuses a card that would use up all the cards while the sides are uneven: with 3
        // cards and 1 each, a third card is blocked.
        if(CardManager.instance.GetCardsNumber() == playerWill + enemyWill && playerWill != enemyWill) return false;

        return true;
    }

    public void AddCardTo(bool isPlayer)
    {
        playerCardsNumber += isPlayer ? 1 : 0;
        enemyCardsNumber += isPlayer ? 0 : 1;
        // Confirm is enabled only while both sides hold the same number of cards.
        if (playerCardsNumber == enemyCardsNumber) {
            ConfirmButtonText.color = Color.white;
            ConfirmButton.interactable = true;
        }
        else
        {
            ConfirmButtonText.color = Color.softRed;
            ConfirmButton.interactable = false;
        }
    }
}
