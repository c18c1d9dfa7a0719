/*
 * One face of a die. It carries the face value, can test whether anything on layerMask overlaps
 * its box, and plays a pulse-and-hop animation on its number visual.
 */
using JetBrains.Annotations;
using DG.Tweening;
using Assets.Scripts;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class DiceSide : MonoBehaviour
{
    public LayerMask layerMask;

    public Transform visualCount;
    public int value;

    public float appearTime;
    public float extandScale;
    public float jumpheight;

    private BoxCollider boxCollider;

    private float defaultSize;
    
    private void Start()
    {
        boxCollider = GetComponent<BoxCollider>();
        defaultSize = visualCount.localScale.x;
        // Made a trigger so it does not collide physically.
        boxCollider.isTrigger = true;
    }

    public bool IsSideActive()
    {
        // The box sits at the collider centre, uses half its size and turns with the side.
        var objs = Physics.OverlapBox(transform.TransformPoint(boxCollider.center),boxCollider.size * 0.5f,transform.rotation,layerMask);
        
        if(objs.Length > 0) return true;

        return false;
    }


    [ContextMenu("CountJumpAnim")]
    public void CountJumpAnim()
    {
        // Two yoyo loops go out and back; SetLink kills the tweens when this object is destroyed.
        visualCount.DOScale(defaultSize * extandScale, appearTime).SetLoops(2, LoopType.Yoyo).SetLink(gameObject);
        visualCount.DOMoveY(visualCount.position.y + jumpheight, appearTime).SetLoops(2, LoopType.Yoyo).SetLink(gameObject);
    }
}
