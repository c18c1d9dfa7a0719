/*
 * Runs xUnit tests against the game through a test host. PlayTests starts a run with Host, seeds
 * Unity's random generator, and sends text commands or pointer moves. They then check the returned
 * screen text and the engine's objects. RuleTests call card effects, dice selection, score
 * counting and the hand directly. All tests share static state such as Engine and the singleton
 * instances, so parallel runs are disabled for the assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>What the player does, through the host's scenes, frame loop, pointer and buttons.</summary>
public class PlayTests
{
    /// <summary>Seed 1 deals 3 cards; seed 2 none, with 4 player and 3 enemy dice; seed 3 deals
    /// AdditionScore and CritDamage, with 2 player and 4 enemy dice.</summary>
    internal static string Play(int seed)
    {
        // The seed is set after Start and just before "play", so the draws made while the game
        // opens follow it.
        Start();
        UnityEngine.Random.InitState(seed);
        return Host.Run("play");
    }

    /// <summary>The game's async void methods outlive a test: none may wait on a test's context.</summary>
    internal static void Start()
    {
        // With no context, continuations of the game's awaited work resume on the thread pool
        // instead of posting back to xUnit's context.
        SynchronizationContext.SetSynchronizationContext(null);
        Host.Start();
    }

    /// <summary>
    /// Steps engine frames until the condition holds. It stops after 20000 frames, so a condition
    /// that never comes true ends the loop and the caller's asserts then fail instead of hanging.
    /// </summary>
    internal static void FramesUntil(Func<bool> done)
    {
        for (int i = 0; i < 20000 && !done(); i++) Engine.Frame();
    }

    /// <summary>
    /// Gathers every trigger fired so far, animator by animator, so a test can see whether a round
    /// result has been announced.
    /// </summary>
    static List<string> Triggers() => Engine.All<Animator>().SelectMany(a => a.triggers).ToList();

    [Fact]
    public void MenuPlayOpensTheGameAndQuitEnds()
    {
        // Seed 2 deals no cards, so the opened game shows only its dice.
        Assert.Contains("== game ==", Play(2));
        Start();
        Host.Run("quit");
        Assert.True(Engine.quit);
    }

    [Fact]
    public void RoundStartShowsDiceAndDealsAHand()
    {
        var screen = Play(3);
        Assert.Contains("round: Round 1", screen);
        Assert.Contains("confirm: shown, enabled", screen);
        Assert.False(CameraMovement.instance.isMoveable);
        // Seed 3 gives 2 player and 4 enemy dice, and the selection lists the player dice first.
        Assert.Equal(new[] { true, true, false, false, false, false }, Host.SelectionDice().Select(d => d.IsPlayer));
        Assert.Equal(new[] { CardType.AdditionScore, CardType.CritDamage }, Host.Hand().Select(c => c.cardType));
        Assert.False(CardManager.instance.hand.InputLocked);
    }

    [Fact]
    public void HoverLiftsACardAndLeavingLowersIt()
    {
        Play(3);
        var card = Host.Hand()[1];
        // The card's world position is projected to screen space, so the pointer lands on it; at
        // 640 700 it is off the card, and the trailing newline proves the "(lifted)" suffix is
        // gone.
        var at = Host.OnScreen(card.transform.position);
        Assert.Contains("1 CritDamage (lifted)", Host.Run($"point {at.x} {at.y}"));
        Assert.Contains("1 CritDamage\n", Host.Run("point 640 700"));
    }

    [Fact]
    public void ACardIsTakenByAFreeDieOrGoesBackToItsSlot()
    {
        Play(3);
        // After AdditionScore goes to player die 0, confirm stays disabled until the enemy side
        // also has a card.
        var screen = Host.Run("drag 0 0");
        Assert.Contains("0 player D", screen);
        Assert.Contains("card AdditionScoreCardEffect", screen);
        Assert.Contains("confirm: shown, disabled", screen);
        // Die 1 is also a player die under seed 3, so CritDamage is refused and stays in the hand,
        // as the balance rule in CardsKeepTheSidesBalanced requires.
        Assert.Contains("hand: 0 CritDamage\n", Host.Run("drag 0 1"));
        // A drop at a point away from every die returns the card to its slot.
        Assert.Contains("hand: 0 CritDamage\n", Host.Run("drag 0 1000 400"));
        Assert.Contains("confirm: shown, enabled", Host.Run("drag 0 2"));
        Assert.Empty(Host.Hand());
    }

    [Fact]
    public void ConfirmThrowsEachSidesDiceWithTheirEffects()
    {
        Play(3);
        Host.Run("drag 0 0");
        Host.Run("drag 0 2");
        // Invoking onClick runs the button's listeners without any pointer event.
        Engine.All<Button>().Single(b => b.gameObject.name == "Confirm").onClick.Invoke();
        FramesUntil(() => Engine.All<Dice>().Count > 0);
        Assert.Empty(Host.SelectionDice());
        Assert.Empty(Host.Hand());
        // While dice roll, the dice camera is raised to priority 10 and the boat's animation
        // stands still.
        Assert.Equal(10, CameraManager.instance.diceCamera.Priority);
        Assert.Equal(0, Boat.Instance.animator.speed);
        var dice = Engine.All<Dice>();
        // The six dice keep selection order: player die 0 carries AdditionScore, the first enemy
        // die carries CritDamage, and the rest use the default effect.
        Assert.Equal(new[] { "AdditionScoreCardEffect", "DefaultCardEffect", "CritDamageCardEffect", "DefaultCardEffect", "DefaultCardEffect", "DefaultCardEffect" },
            dice.Select(d => d.data.cardEffect.GetType().Name));
        // A die given a card gets a second material named after the card type.
        Assert.Equal(new[] { "player", "AdditionScore edge" }, dice[0].body.sharedMaterials.Select(m => m.name));
        Assert.Equal("enemy", dice[5].body.sharedMaterials[0].name);
    }

    [Fact]
    public void RestedDiceAreScoredAndTheHigherScoreWins()
    {
        Play(2);
        Engine.All<Button>().Single(b => b.gameObject.name == "Confirm").onClick.Invoke();
        // Any trigger means counting has finished and a side has been declared the winner.
        FramesUntil(() => Triggers().Count > 0);
        var dice = Engine.All<Dice>();
        Assert.All(dice, d => Assert.Equal(0, d.GetComponent<Rigidbody>().angularVelocity.magnitude));
        // Each die's result is the value of its side that lies lowest in world space, and the
        // scores must equal the sums of those values.
        int Face(Dice d) => d.diceSides.OrderBy(s => s.transform.position.y).First().value;
        var score = ScoreCountManager.instance;
        Assert.Equal(dice.Where(d => d.isPlayers).Sum(Face), score.currentPlayerScore);
        Assert.Equal(dice.Where(d => !d.isPlayers).Sum(Face), score.currentEnemyScore);
        // By this expression a tie counts as EnemyWin.
        Assert.Equal(score.currentPlayerScore > score.currentEnemyScore ? "PlayerWin" : "EnemyWin", Triggers().Single());
    }

    [Fact]
    public void PlayerWinPaysCoinsAndPayingTheDebtWins()
    {
        Play(2);
        var coins = RoundManager.instance.coins;
        RoundManager.instance.PlayerWin(22);
        Host.Settle();
        Assert.Equal("22", coins.currentCoins.text);
        Assert.Equal(4, Engine.All<Rigidbody>().Count(r => r.gameObject.name == "Coin"));
        // The scale drops by the coin total over 60, so 22 coins give -22/60 ≈ -0.367.
        Assert.Equal(-22f / 60, coins.scale.localPosition.y, 3);
        Assert.Contains("next round: shown", Host.Show());
        // 38 more brings the total to 60, the divisor above, and the game moves to scene 3.
        RoundManager.instance.PlayerWin(38);
        Host.Settle();
        Assert.Equal(3, Engine.scene);
    }

    [Fact]
    public void EnemyWinPutsOutACandleAndTheLastLifeLoses()
    {
        Play(2);
        var health = RoundManager.instance.health;
        RoundManager.instance.EnemyWin();
        Host.Settle();
        // Candles go out from the last one, and each loss spawns one particle system.
        Assert.Equal(new[] { true, true, false }, health.candleFires.Select(f => f.activeSelf));
        Assert.Single(Engine.All<ParticleSystem>());
        RoundManager.instance.EnemyWin();
        Host.Settle();
        Assert.False(health.candleFires[1].activeSelf);
        RoundManager.instance.EnemyWin();
        Host.Settle();
        // The third loss, with no candle left, moves the game to scene 2.
        Assert.Equal(2, Engine.scene);
    }

    [Fact]
    public void RoundEndClearsTheTableAndNextStartsTheNextRound()
    {
        Play(2);
        var screen = Host.Run("confirm");
        // The text before the final hand section is the round-end screen, which has returned to
        // the default view.
        Assert.EndsWith("view: default view", screen[..screen.LastIndexOf("\nhand")]);
        Assert.Contains("player score: 0\nenemy score: 0", screen[screen.LastIndexOf("== game")..]);
        Assert.Empty(Engine.All<Dice>());
        Assert.Contains("next round: shown", screen);
        // The screen is 1280 wide, so x 1280 is the right edge; after the round the camera may
        // turn, reaching a yaw of 5 degrees.
        Host.Run("point 1280 360");
        Assert.Equal(5, CameraMovement.instance.transform.rotation.eulerAngles.y, 3);
        screen = Host.Run("next");
        Assert.Contains("round: Round 2", screen);
        Assert.Contains("next round: hidden", screen);
    }

    [Fact]
    public void RaycasterMapsThePointerThroughThePicture()
    {
        Play(3);
        var raycaster = Engine.All<RenderTexturePhysicsRaycaster>().Single();
        var card = Host.Hand()[0];
        var results = new List<RaycastResult>();
        // A pointer at the card's screen position hits exactly that card.
        raycaster.Raycast(new PointerEventData { position = Host.OnScreen(card.transform.position) }, results);
        Assert.Equal(card.gameObject, results.Single().gameObject);
        results.Clear();
        var edge = raycaster.eventCamera.ScreenPointToRay(new Vector3(0, 360));
        card.transform.position = edge.origin + edge.direction * 10;
        // The card is placed on the ray for x 0, but x -5 lies outside the picture, so nothing is
        // hit.
        raycaster.Raycast(new PointerEventData { position = new Vector2(-5, 360) }, results);
        Assert.Empty(results);
        // Showing only the right half of the camera image, screen x 0 maps to u = 0.5 + 0 × 0.5 =
        // 0.5, which is camera x 640 of 1280.
        Engine.All<RawImage>().Single().uvRect = new Rect(0.5f, 0, 0.5f, 1);
        Assert.True(raycaster.TryScreenPointToRay(new Vector2(0, 360), out var ray, out var inside) && inside);
        Assert.Equal(raycaster.eventCamera.ScreenPointToRay(new Vector3(640, 360)).direction.x, ray.direction.x, 4);
    }

    [Fact]
    public void TheLiveViewIsTheHighestPriority()
    {
        Play(2);
        var point = new GameObject("candle point").transform;
        point.position = new Vector3(-8, 4, -2);
        // After one frame, the candle view outranks the others and the main camera follows it.
        CameraManager.instance.MoveToCandle(point);
        Engine.Frame();
        Assert.Equal(point.position.y, Camera.main.transform.position.y);
        Assert.Contains("view: candle view", Host.Show());
    }

    [Fact]
    public void CoinsAreSpentOnlyWhenThereAreEnough()
    {
        Play(2);
        var coins = RoundManager.instance.coins;
        coins.playerScore = 10;
        // The check is inclusive: 10 coins cover a cost of 10 but not 11.
        Assert.True(coins.IsEnoughMoney(10));
        Assert.False(coins.IsEnoughMoney(11));
        coins.TakeMoney(4);
        Assert.Equal(6, coins.playerScore);
    }
}

/// <summary>The rules that play rests on.</summary>
public class RuleTests
{
    /// <summary>
    /// Both scores start at 10. For example, _2X with a D4 showing 4 gives 10 - 8 = 2, and with 5
    /// on a D6 it gives 20; Steal with 5 leaves the player at 10 and halves the enemy to 5.
    /// </summary>
    [Theory]
    [InlineData(0, 4, DiceType.D4, 2, 10)]
    [InlineData(0, 6, DiceType.D6, -2, 10)]
    [InlineData(0, 8, DiceType.D8, -6, 10)]
    [InlineData(0, 10, DiceType.D10, -10, 10)]
    [InlineData(0, 12, DiceType.D12, -14, 10)]
    [InlineData(0, 20, DiceType.D20, -30, 10)]
    [InlineData(0, 5, DiceType.D6, 20, 10)]
    [InlineData(1, 3, DiceType.D6, 23, 10)]
    [InlineData(2, 1, DiceType.D6, 60, 10)]
    [InlineData(2, 2, DiceType.D6, 9, 10)]
    [InlineData(3, 4, DiceType.D6, 20, 10)]
    [InlineData(3, 3, DiceType.D6, 4, 10)]
    [InlineData(4, 5, DiceType.D6, 10, 5)]
    [InlineData(5, 4, DiceType.D6, 14, 10)]
    public void CardEffectsChangeTheScores(int effect, int value, DiceType type, int player, int enemy)
    {
        PlayTests.Start();
        // The fresh manager becomes the singleton, so the effect writes to these scores.
        var score = ScoreCountManager.instance = new GameObject().AddComponent<ScoreCountManager>();
        score.currentPlayerScore = score.currentEnemyScore = 10;
        // The first theory argument indexes this array, so row order must match it.
        CardEffect[] effects = { new _2XCardEffect(), new AdditionScoreCardEffect(), new CritDamageCardEffect(), new HalfCardEffect(), new StealCardEffect(), new DefaultCardEffect() };
        effects[effect].UseEffect(value, type, true);
        Assert.Equal((player, enemy), (score.currentPlayerScore, score.currentEnemyScore));
    }

    [Fact]
    public void CardsKeepTheSidesBalanced()
    {
        PlayTests.Play(1);
        var selection = DiceSelectionManager.instance;
        // Each side takes one card: a player card disables confirm until the enemy side has one,
        // and after that neither side accepts another.
        Assert.True(selection.IsAllowed(true));
        selection.AddCardTo(true);
        Assert.False(selection.ConfirmButton.interactable);
        Assert.False(selection.IsAllowed(true));
        selection.AddCardTo(false);
        Assert.True(selection.ConfirmButton.interactable);
        Assert.False(selection.IsAllowed(false));
        Assert.False(selection.IsAllowed(true));
    }

    [Fact]
    public void CountingWaitsForEveryDieAndGoesToTheHigherScore()
    {
        PlayTests.Play(2);
        var score = ScoreCountManager.instance;
        var animator = GameManager.instance.canvasAnimator;
        Dice Die(bool isPlayers)
        {
            var g = new GameObject();
            g.SetActive(false);
            var d = g.AddComponent<Dice>();
            d.isPlayers = isPlayers;
            return d;
        }
        (score.rollingPlayerDices, score.rollingEnemyDices) = (1, 2);
        score.SetDice(Die(true));
        score.SetDice(Die(false));
        Host.Settle();
        Assert.DoesNotContain("EnemyWin", animator.triggers);
        score.SetDice(Die(false));
        Host.Settle();
        Assert.Contains("EnemyWin", animator.triggers);
        // After the queues are cleared, a single player die with the player ahead at 1 leads to
        // PlayerWin.
        score.ClearDiceQueues();
        score.currentPlayerScore = 1;
        (score.rollingPlayerDices, score.rollingEnemyDices) = (1, 0);
        score.SetDice(Die(true));
        Host.Settle();
        Assert.Contains("PlayerWin", animator.triggers);
    }

    [Fact]
    public void AnOutOfRangeIndexAppendsTheCard()
    {
        PlayTests.Play(3);
        var hand = CardManager.instance.hand;
        var card = Host.Hand()[0];
        hand.RemoveCard(card);
        // After removal the hand holds one card, so index 5 is past the end and the card is
        // appended at index 1.
        hand.AddCard(card, 5);
        Assert.Equal(1, hand.IndexOf(card));
    }
}
