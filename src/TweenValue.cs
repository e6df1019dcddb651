// The game's own tween of a number, built like the NGUI tweens: TopController's coin and diamond counters read Value until IsFinished.
using UnityEngine;

public class TweenValue : UITweener
{
	public float from;
	public float to;

	private float mValue;

	public float Value
	{
		get { return mValue; }
	}

	// UITweener switches itself off once it reaches the end.
	public bool IsFinished
	{
		get { return !enabled; }
	}

	protected override void OnUpdate(float factor)
	{
		mValue = from + (to - from) * factor;
	}

	public static TweenValue Begin(GameObject go, float duration, float from, float to)
	{
		TweenValue comp = Begin<TweenValue>(go, duration);
		comp.from = from;
		comp.to = to;
		comp.mValue = from;
		FinishIfInstant(comp);
		return comp;
	}
}
