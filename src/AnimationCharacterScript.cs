/*
 * Shows one mood animation of a character at a time by enabling its sprite object and hiding the
 * others, with ChangeAnimation as the single switch point. Update watches the non-looping happy
 * and frighten clips, replays them up to their round limits, then falls back through SetToIdle.
 * SetTenSec sets a flag that turns that fallback into WORRY. While WORRY or SAD is shown, HAPPY
 * and FRIGHTEN requests are ignored.
 */
using UnityEngine;

public class AnimationCharacterScript : MonoBehaviour {

	public UISpriteAnimation idle;
	public UISpriteAnimation happy;
	public UISpriteAnimation sad;
	public UISpriteAnimation worry;
	public UISpriteAnimation frighten;
	
	private CharacterAnimationType currentType = CharacterAnimationType.NONE;
	
	private bool isTenSec = false;
	
	public int maxHappyRound = 1;
	private int happyCnt = 0;
	
	public int maxFrightenRound = 1;
	private int frightenCnt = 0;
	
	// Use this for initialization
	void Start () {
		// Without looping, isPlaying turns false when a clip ends, which is how Update counts
		// finished rounds.
		if(happy != null) happy.loop = false;
		if(frighten != null) frighten.loop = false;
	}
	
	// Update is called once per frame
	void Update () {
		if(currentType == CharacterAnimationType.HAPPY) {
			if(happy != null && !happy.isPlaying) {
				
				// With maxHappyRound 2, the first end gives a count of 1 and a replay, and the
				// second end gives 2 and a fallback. A limit of 0 or 1 ends after one play.
				happyCnt++;
				if(happyCnt >= maxHappyRound) {
					SetToIdle();
				}
				else {
					happy.ResetToBeginning();
				}
				
			}
		}
		else if(currentType == CharacterAnimationType.FRIGHTEN) {
			if(frighten != null && !frighten.isPlaying) {
				
				frightenCnt++;
				if(frightenCnt >= maxFrightenRound) {
					SetToIdle();
				}
				else {
					frighten.ResetToBeginning();
				}
				
			}
		}
	}
	
	public void SetToIdle() {
		// Once SetTenSec has run, every fallback from HAPPY or FRIGHTEN lands on WORRY instead of
		// IDLE.
		if(isTenSec == false) {
			ChangeAnimation(CharacterAnimationType.IDLE);
		}
		else {
			ChangeAnimation(CharacterAnimationType.WORRY);
		}
	}
	
	public void SetTenSec() {
		isTenSec = true;
		// Only a resting character (nothing shown yet, or idle) switches at once; a running mood
		// keeps going and settles into WORRY through SetToIdle.
		if(currentType == CharacterAnimationType.NONE || currentType == CharacterAnimationType.IDLE) {
			ChangeAnimation(CharacterAnimationType.WORRY);
		}
	}
	
	public void ChangeAnimation(CharacterAnimationType type) {	
		
		// Asking again for HAPPY or FRIGHTEN restarts that clip and its round count. A repeated
		// request for any other state returns with nothing changed.
		if(currentType == type && type != CharacterAnimationType.NONE
		   && type != CharacterAnimationType.SAD && type != CharacterAnimationType.WORRY )
		{
			if(happy != null && type == CharacterAnimationType.HAPPY) {
				happyCnt = 0;
				happy.ResetToBeginning();
			}
			else if(frighten != null && type == CharacterAnimationType.FRIGHTEN) {
				frightenCnt = 0;
				frighten.ResetToBeginning();
			}
			return;
		}
		else if(currentType == type) {
			return;
		}
		
		// WORRY and SAD act as a lock against the short reactions.
		if((currentType == CharacterAnimationType.WORRY || currentType == CharacterAnimationType.SAD) 
		   && (type == CharacterAnimationType.HAPPY || type == CharacterAnimationType.FRIGHTEN)) 
		{
			return;
		}
		
		// Cancels any scheduled SetToIdle call, so a delayed fallback cannot replace the state
		// chosen here.
		StopInvoke();
		
		// NONE leaves idle visible but hides every other clip, and the switch below shows nothing
		// new for it.
		if(type != CharacterAnimationType.NONE && idle != null) {
			idle.gameObject.SetActive(false);	
		}
		if(type != CharacterAnimationType.HAPPY && happy != null) {
			happy.gameObject.SetActive(false);	
		}
		if(type != CharacterAnimationType.SAD && sad != null) {
			sad.gameObject.SetActive(false);	
		}
		if(type != CharacterAnimationType.WORRY && worry != null) {
			worry.gameObject.SetActive(false);	
		}
		if(type != CharacterAnimationType.FRIGHTEN && frighten != null) {
			frighten.gameObject.SetActive(false);	
		}
		
		switch(type) {
		case CharacterAnimationType.IDLE :
			{
				if(idle != null) { 
					idle.gameObject.SetActive(true);
					idle.ResetToBeginning();
				}
				break;
			}
		case CharacterAnimationType.HAPPY :
			{
				if(happy != null) {
					happy.gameObject.SetActive(true);
					happy.ResetToBeginning();
					happyCnt = 0;
				}
				else {
					// With no happy clip, idle stands in while currentType still becomes HAPPY.
					// Update then skips counting, so it stays HAPPY until another change.
					idle.gameObject.SetActive(true);
					idle.ResetToBeginning();	
				}
				break;
			}
		case CharacterAnimationType.FRIGHTEN :
			{
				if(frighten != null) {
					frighten.gameObject.SetActive(true);
					frighten.ResetToBeginning();
					frightenCnt = 0;
					
					// SFX
					SoundController.Instance.PlayAnimalSFX(this.gameObject.name+ "_wrong");
				}
				else {
					idle.gameObject.SetActive(true);
					idle.ResetToBeginning();	
				}
				break;
			}
		case CharacterAnimationType.SAD :
			{
				if(sad != null) {
					sad.gameObject.SetActive(true);
					sad.ResetToBeginning();
				}
				else {
					idle.gameObject.SetActive(true);
					idle.ResetToBeginning();	
				}
				break;
			}
		case CharacterAnimationType.WORRY :
			{
				if(worry != null) {
					worry.gameObject.SetActive(true);
					worry.ResetToBeginning();
				}
				else {
					idle.gameObject.SetActive(true);
					idle.ResetToBeginning();	
				}
				break;
			}
		}
		
		currentType = type;
	}
	
	private void StopInvoke() {
		if(IsInvoking("SetToIdle"))
      		CancelInvoke("SetToIdle");
	}
}
