/*
 * Scales its own object between 1 and 100, with the collider on while it is at normal size;
 * MoveInMoveOut chains both steps with fixed waits.
 */
using UnityEngine;
using System.Collections;

public class WhaleBlackAnimationController : MonoBehaviour 
{
    private static WhaleBlackAnimationController instance;
    public static WhaleBlackAnimationController Instance { get { return instance; } }

    public TweenScale tweenScale;
    private float tweenDuration = 0.5f;

    void Awake()
    {
        instance = this;
    }

    public void MoveIn()
    {
        GetComponent<Collider>().enabled = true;
        TweenScale.Begin(gameObject, tweenDuration, Vector3.one);
    }

    public void MoveOut()
    {
        TweenScale.Begin(gameObject, tweenDuration, Vector3.one * 100);
        // The collider turns off as the scale-up starts, not when it ends.
        GetComponent<Collider>().enabled = false;
    }

    public void MoveInMoveOut()
    {
        StartCoroutine(AnimateMoveInMoveOut());
    }

    private IEnumerator AnimateMoveInMoveOut()
    {
        GetComponent<Collider>().enabled = true;
        TweenScale.Begin(gameObject, tweenDuration, Vector3.one);

        yield return new WaitForSeconds(tweenDuration);
        // Sets the referenced TweenScale's duration to zero after the first tween has had its full
        // time.
        tweenScale.duration = 0;
        yield return new WaitForSeconds(0.5f);
        TweenScale.Begin(gameObject, tweenDuration, Vector3.one * 100);

        yield return new WaitForSeconds(0.5f);
        // Turned off 0.5 s after the outward tween starts, which equals tweenDuration.
        GetComponent<Collider>().enabled = false;
    }
}
