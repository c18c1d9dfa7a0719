/*
 * Keeps the player's lives as candles. Each TakeDamage removes a life and, two seconds later,
 * shakes and blows out one candle with a sound and a particle burst.
 */
using System;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using Assets.Scripts;

public class PlayerHealth : MonoBehaviour
{
    public int maxHealth;
    public int currentHealth;

    public GameObject[] candleFires;

    public float explodePreparation;
    public float shakePower;

    public ParticleSystem explode;

    [Header("Sound")]
    public AudioData explodeSound;
    void Start()
    {
        currentHealth = maxHealth;
    }
    public void TakeDamage()
    {
        // The candle used is indexed by the new health: 3 lives down to 2 picks candleFires[2].
        currentHealth--;
        ExplodeCandle();
    }

    private async UniTask ExplodeCandle()
    {
        await UniTask.Delay(2000);
        candleFires[currentHealth].transform.DOShakePosition(explodePreparation, shakePower).OnComplete(()=>{
            candleFires[currentHealth].SetActive(false);
            AudioManager.instance.PlayOneShoot(explodeSound);
            Instantiate(explode,candleFires[currentHealth].transform.position, Quaternion.identity);
        });
    }

    public bool isPlayerAlive()
    {
        // The player counts as dead at zero or below.
        if(currentHealth <= 0)
        return false;
        return true;
    }
}
