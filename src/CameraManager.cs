/*
 * Switches between three virtual cameras by giving the chosen one priority 10 and the other two 0.
 * Moving to the dice view pauses the boat's animation, and moving back to the default view resumes
 * it. Both of those moves then wait blendTime seconds, so awaiting callers continue after the
 * blend, but the candle move returns without waiting.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

public class CameraManager : MonoBehaviour
{
    public static CameraManager instance;
    public Cinemachine.CinemachineVirtualCamera defaultCamera;
    public Cinemachine.CinemachineVirtualCamera diceCamera;
    public Cinemachine.CinemachineVirtualCamera candle;
    public float blendTime;

    void Awake()
    {
        instance = this;
    }

    public async UniTask MoveToDiceCamera()
    {
        diceCamera.Priority = 10;
        defaultCamera.Priority = 0;
        candle.Priority = 0;
        Boat.Instance.StopAnimation();

        // blendTime is in seconds, so 0.5 becomes a 500 ms delay; the int cast truncates any
        // fraction of a millisecond.
        await UniTask.Delay((int)(blendTime * 1000));
    }

    public async UniTask MoveToDefaultCamera()
    {
        defaultCamera.Priority = 10;
        diceCamera.Priority = 0;
        candle.Priority = 0;
        Boat.Instance.StartAnimation();

        await UniTask.Delay((int)(blendTime * 1000));
    }

    public async UniTask MoveToCandle(Transform point)
    {
        candle.transform.position = point.position;
        candle.transform.rotation = point.rotation;
        diceCamera.Priority = 0;
        defaultCamera.Priority = 0;
        candle.Priority = 10;
    }
}
