/*
 * Holds the most recently awakened boat globally so camera moves can pause or resume its animator.
 */
using UnityEngine;

public class Boat : MonoBehaviour
{
    public static Boat Instance;
    public Animator animator;
    private void Awake()
    {
        Instance = this;
    }
    public void StopAnimation()
    {
        animator.speed = 0;
    }
    public void StartAnimation()
    {
        animator.speed = 1;
    }
}
