/*
 * Shared tween helper: fades an object's alpha, pops a popup in or out by scale, and slides an
 * object in from, or out to, 800 units below. Each uses a fixed duration that other controllers
 * read to time their follow-up steps.
 */
using UnityEngine;

public class UIAnimationController : MonoBehaviour
{

    private static UIAnimationController instance;
    public static UIAnimationController Instance { get { return instance; } }

    private float scaleDuration = 0.2f;
    public float ScaleDuration { get { return scaleDuration; } }

    private float fadeDuration = 0.5f;
    public float FadeDuration { get { return fadeDuration; } }

    private float tweenPosDuration = 0.2f;
    public float TweenPosDuration { get { return tweenPosDuration; } }

    void Awake()
    {
        instance = this;
    }
    public void FadeInScene(GameObject go)
    {
        // Alpha goes to 0, so fading the scene in means clearing an overlay such as the title's
        // black panel.
        TweenAlpha.Begin(go, fadeDuration, 0);
    }

    public void FadeOutScene(GameObject go)
    {
        TweenAlpha.Begin(go, fadeDuration, 1);
    }

    public void ScaleInPopup(GameObject go)
    {
        // The start value is forced before each tween, so a half-finished earlier tween cannot
        // leave the popup partway.
        go.transform.localScale = Vector3.zero;
        TweenScale.Begin(go, scaleDuration, Vector3.one);
    }

    public void ScaleOutPopup(GameObject go)
    {
        go.transform.localScale = Vector3.one;
        TweenScale.Begin(go, scaleDuration, Vector3.zero);
    }

    public void TweenPositionIn(GameObject go)
    {
        go.transform.localPosition = Vector3.down * 800;
        TweenPosition.Begin(go, tweenPosDuration, Vector3.zero);
    }

    public void TweenPositionOut(GameObject go)
    {
        go.transform.localPosition = Vector3.zero;
        TweenPosition.Begin(go, tweenPosDuration, Vector3.down * 800);
    }
}
