/*
 * Drives one rolled die. Init stores its DiceData and owner, then tints the body and edge
 * materials. Update watches the rigidbody until it has stayed still for a second. The lowest side
 * is then taken as the result and handed to ScoreCountManager, and OnRollStoped fires. ActiveDice
 * later applies the card effect with that side's value. The first collision plays one random hit
 * sound.
 */
using System;
using Assets.Scripts;
using UnityEngine;

public class Dice : MonoBehaviour
{
    public DiceData data;
    public bool isPlayers;
    public DiceSide[] diceSides;
    public MeshRenderer body;
    public Material playerMaterial;
    public Material enemyMaterial;
    public Material[] cardEffectMaterial;
    public AudioData[] diceHitingSound;
    private Rigidbody _rb;
    private DiceSide activeSide;

    private bool isStoped;
    private bool isSoundPlayed;
    private float stopCheckTime = 1;

    public event Action OnRollStoped;

    private void Start()
    {
        _rb = GetComponent<Rigidbody>();
    }

    public void Init(DiceData data, bool isPlayers)
    {
        this.data = data;
        this.isPlayers = isPlayers;
        SetDiceMaterial();
    }

    private void SetDiceMaterial()
    {
        var mat = body.sharedMaterials;
        // Slot 0 takes the body colour for the owner; slot 1 is the edge, which is set from the
        // card effect.
        mat[0] = isPlayers ? playerMaterial : enemyMaterial;
        SetEdgeMaterials(mat);

        body.sharedMaterials = mat;
    }

    /// <summary>
    /// Matches the exact runtime type, not subclasses; any other effect type leaves slot 1 as it
    /// was.
    /// </summary>
    private void SetEdgeMaterials(Material[] materials)
    {
        if (data.cardEffect.GetType() == typeof(_2XCardEffect))
        {
            materials[1] = cardEffectMaterial[0];
        }

        if (data.cardEffect.GetType() == typeof(AdditionScoreCardEffect))
        {
            materials[1] = cardEffectMaterial[1];
        }

        if (data.cardEffect.GetType() == typeof(CritDamageCardEffect))
        {
            materials[1] = cardEffectMaterial[2];
        }

        if (data.cardEffect.GetType() == typeof(HalfCardEffect))
        {
            materials[1] = cardEffectMaterial[3];
        }

        if (data.cardEffect.GetType() == typeof(StealCardEffect))
        {
            materials[1] = cardEffectMaterial[4];
        }
    }


    public void Update()
    {
        // Both speeds must stay under 0.0001 for a full second of accumulated frames; any movement
        // resets the timer to 1.
        if (!isStoped && _rb.linearVelocity.magnitude < 0.0001f  && _rb.angularVelocity.magnitude < 0.0001f )
        {
            stopCheckTime -= Time.deltaTime;
        }
        else
        {
            stopCheckTime = 1;
        }

        // isStoped latches, so the result and the event happen once per die.
        if (!isStoped && stopCheckTime <= 0)
        {
            isStoped = true;
            SetRolledValue();
            OnRollStoped?.Invoke();
        }
    } 

    public void SetRolledValue()
    {
        // Picks the side whose transform is lowest in world space.
        activeSide = diceSides[0];
        for (int i = 1; i < diceSides.Length; i++)
        {
            if (diceSides[i].transform.position.y < activeSide.transform.position.y)
            {
                activeSide = diceSides[i];
            }
        }

        ScoreCountManager.instance.SetDice(this);
    }
    
    public void ActiveDice()
    {
        // The Unity null check returns early when the die has been destroyed or has not settled
        // yet.
        if (this == null || activeSide == null) return;
        
        data.cardEffect.UseEffect(activeSide.value,data.type,isPlayers);
        activeSide.CountJumpAnim();
    }

    private void OnCollisionEnter(Collision collision)
    {
        // isSoundPlayed is never cleared, so only the first collision makes a sound.
        if (collision.collider != null && !isSoundPlayed) {
            isSoundPlayed = true;
            var sound = diceHitingSound[UnityEngine.Random.Range(0, diceHitingSound.Length)];
            AudioManager.instance.PlayOneShoot(sound);
        }
    }
}
