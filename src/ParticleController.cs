// The game scene's effects: objects it shows in place or places on cards, each hidden again by its DisableOnTimeScript.
using UnityEngine;
using System.Collections.Generic;

public class ParticleController : MonoBehaviour
{
	public enum ParticleType
	{
		SKILLREADY, BONUSTIME, LASTBONUS, THUNDER, BOMBALL, BOMB, PLUSTIME, HINT, COMBO, SPAWN, RESULT
	}

	private static ParticleController instance;
	public static ParticleController Instance { get { return instance; } }

	// One effect object per ParticleType, in the enum's order. BONUSTIME has no timer and stays
	// until HideBonusTimeParticle.
	public List<GameObject> particleList = new List<GameObject>();
	public GameObject rightCardParticle;
	// The "+N" time shown by AnimateAddTime.
	public NumberSpriteManager addTimeNumber;

	// Copies placed on cards, per effect object, reused once they have hidden themselves.
	private Dictionary<GameObject, List<GameObject>> copyDic = new Dictionary<GameObject, List<GameObject>>();

	void Awake()
	{
		instance = this;
	}

	public void ShowNormalParticle(ParticleType type)
	{
		Show(particleList[(int)type]);
	}

	public void ShowParticleOnPosition(ParticleType type, GameObject target)
	{
		ShowOn(particleList[(int)type], target);
	}

	public void ShowParticleOnRightCard(GameObject card1, GameObject card2)
	{
		ShowOn(rightCardParticle, card1);
		ShowOn(rightCardParticle, card2);
	}

	public void HideBonusTimeParticle()
	{
		particleList[(int)ParticleType.BONUSTIME].SetActive(false);
	}

	public void AnimateAddTime(int seconds)
	{
		Show(addTimeNumber.gameObject);
		addTimeNumber.SetupNumber(seconds);
		addTimeNumber.transform.localScale = Vector3.zero;
		TweenScale.Begin(addTimeNumber.gameObject, 0.3f, Vector3.one);
	}

	// Switching off and on restarts the effect and its DisableOnTimeScript timer.
	private void Show(GameObject go)
	{
		go.SetActive(false);
		go.SetActive(true);
	}

	private void ShowOn(GameObject effect, GameObject target)
	{
		List<GameObject> copies;
		if (!copyDic.TryGetValue(effect, out copies))
		{
			copies = new List<GameObject>();
			copyDic.Add(effect, copies);
		}
		GameObject go = copies.Find(c => !c.activeSelf);
		if (go == null)
		{
			go = NGUITools.AddChild(gameObject, effect);
			copies.Add(go);
		}
		go.transform.position = target.transform.position;
		Show(go);
	}
}
