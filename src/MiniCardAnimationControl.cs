/*
 * Flies a half-scale copy of a card from the mini-card panel toward the score label while fading
 * it, then parks it far off-screen under its main card. Move stops any running flight, then resets
 * parent, position, scale, alpha and sprite, so each call restarts cleanly.
 */
using UnityEngine;
using System.Collections;

public class MiniCardAnimationControl : MonoBehaviour
{
    public UISprite cardSpr;
    public UISprite bgSpr;
    public CardControl mainCard;
    /// <summary>
    /// True only while AnimationMove runs; Move checks it to stop the old flight first.
    /// </summary>
    private  bool isMove;
	// Use this for initialization
	void Start ()
	{
	    transform.localPosition = Vector3.up*100000;
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void Move(string cardSprName)
    {
        if (isMove)
        {
            StopCoroutine("AnimationMove");
            isMove = false;
        }

        transform.localPosition = Vector3.zero;
        transform.parent = GamePlayController.Instance.miniCardPanel.transform;
        transform.localScale = Vector3.one * 0.5f;
        // A zero-time tween sets the alpha and stops the last flight's fades.
        TweenAlpha.Begin(cardSpr.gameObject, 0f, 1.0f);
        TweenAlpha.Begin(bgSpr.gameObject, 0f, 1.0f);

        cardSpr.spriteName = cardSprName;
        cardSpr.MakePixelPerfect();
        StartCoroutine("AnimationMove");
    }

    IEnumerator AnimationMove()
    {
        isMove = true;
        TweenPosition.Begin(gameObject, 0.5f, GamePlayController.Instance.scoreLabel.transform.position, true);
        yield return new WaitForSeconds(0.3f);
        // The fade starts 0.3 s in and lasts 0.25 s, ending at 0.55 s, just before the card is
        // parked at 0.6 s.
        TweenAlpha.Begin(cardSpr.gameObject, 0.25f, 0.0f);
        TweenAlpha.Begin(bgSpr.gameObject, 0.25f, 0.0f);
        yield return new WaitForSeconds(0.3f);
        transform.localPosition = Vector3.up*100000;
        transform.parent = mainCard.transform;
        gameObject.transform.localPosition = Vector3.zero;
        isMove = false;
    }
}
