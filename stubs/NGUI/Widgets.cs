// Stand-in for NGUI: the widgets, panel, buttons, toggle, input, progress bar and sprite animation (they hold their state).
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	private float mAlpha = 1f;

	public float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}
}

public class UIWidget : UIRect
{
	public int width = 100;
	public int height = 100;

	public void MakePixelPerfect()
	{
		Vector3 pos = transform.localPosition;
		transform.localPosition = new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), Mathf.Round(pos.z));
	}
}

public class UILabel : UIWidget
{
	public string text = "";
}

public class UISprite : UIWidget
{
	public string spriteName = "";
	private float mFillAmount = 1f;

	public float fillAmount
	{
		get { return mFillAmount; }
		set { mFillAmount = Mathf.Clamp01(value); }
	}
}

public class UITexture : UIWidget
{
	public Texture mainTexture;
}

public class UIPanel : UIRect
{
	public int depth;

	// Nothing is drawn, so there are no draw calls to rebuild.
	public void Refresh()
	{
	}
}

public class UIButtonColor : MonoBehaviour
{
	public enum State
	{
		Normal,
		Hover,
		Pressed,
		Disabled,
	}

	protected State mState = State.Normal;

	public virtual void SetState(State state, bool instant)
	{
		mState = state;
	}
}

public class UIButton : UIButtonColor
{
	public string hoverSprite;
	public string pressedSprite;
	public string disabledSprite;
	private string mNormalSprite;
	private bool mEnabled = true;

	public string normalSprite
	{
		get { return mNormalSprite; }
		set
		{
			mNormalSprite = value;
			if (mState == State.Normal) ShowSprite(value);
		}
	}

	// A disabled button takes no taps: its collider goes off and it shows the disabled sprite.
	public bool isEnabled
	{
		get { return mEnabled; }
		set
		{
			mEnabled = value;
			Collider col = GetComponent<Collider>();
			if (col != null) col.enabled = value;
			SetState(value ? State.Normal : State.Disabled, true);
		}
	}

	public override void SetState(State state, bool instant)
	{
		base.SetState(state, instant);
		switch (state)
		{
			case State.Hover: ShowSprite(hoverSprite); break;
			case State.Pressed: ShowSprite(pressedSprite); break;
			case State.Disabled: ShowSprite(disabledSprite); break;
			default: ShowSprite(mNormalSprite); break;
		}
	}

	private void ShowSprite(string name)
	{
		UISprite sprite = GetComponent<UISprite>();
		if (sprite != null && !string.IsNullOrEmpty(name)) sprite.spriteName = name;
	}
}

// Scales the button on hover and press; there is no pointer here, so it only holds its enabled flag.
public class UIButtonScale : MonoBehaviour
{
}

public class UIToggle : MonoBehaviour
{
	public bool value;
}

public class UIInput : MonoBehaviour
{
	public string value = "";
}

public class UIProgressBar : MonoBehaviour
{
	private float mValue = 1f;

	public float value
	{
		get { return mValue; }
		set { mValue = Mathf.Clamp01(value); }
	}
}

// Shows the frames namePrefix + "1" .. namePrefix + frameCount on the UISprite of its object
// (the frame names an atlas would list for the prefix); without loop it stops after the last one.
public class UISpriteAnimation : MonoBehaviour
{
	public string namePrefix = "";
	public int frameCount = 1;
	public int framesPerSecond = 30;
	public bool loop = true;

	private int mIndex;
	private float mDelta;
	private bool mActive = true;

	public bool isPlaying { get { return mActive; } }

	void Update()
	{
		if (!mActive || framesPerSecond <= 0) return;
		mDelta += RealTime.deltaTime;
		float rate = 1f / framesPerSecond;
		while (mActive && mDelta >= rate)
		{
			mDelta -= rate;
			if (++mIndex >= Mathf.Max(frameCount, 1))
			{
				mIndex = 0;
				mActive = loop;
			}
			if (mActive) ShowFrame();
		}
	}

	public void ResetToBeginning()
	{
		mActive = true;
		mIndex = 0;
		mDelta = 0f;
		ShowFrame();
	}

	private void ShowFrame()
	{
		UISprite sprite = GetComponent<UISprite>();
		if (sprite != null) sprite.spriteName = namePrefix + (mIndex + 1);
	}
}
