/*
 * Plays the game's background music and sound effects through Unity AudioSources. Start restores
 * the saved music volume from PlayerPrefs, loads every clip under Resources/AnimalVoice into a
 * dictionary keyed by clip name, and starts the non-gameplay track. Sound effects rotate through a
 * pool of sources so that overlapping effects can play at once. A separate looping pair of sources
 * handles the last-ten-seconds warning, and while its animal voice plays, PlayAnimalSFX stays
 * silent.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SfxData
{
	public AudioClip bomb;
	public AudioClip thunder;
	public AudioClip thunderAll;
	public List<AudioClip> rightCardList;
	public AudioClip wrongCard;
	public AudioClip selectCard;
	public AudioClip buyItem;
	public AudioClip fullSkill;
	public AudioClip hintSkill;
	public AudioClip scoreBonus;
	public AudioClip addTimeSkill;
	public AudioClip spawnBombSkill;
	public AudioClip gameOver;
	public AudioClip last10Sec;
	public AudioClip useHeart;
	public AudioClip levelup;
	public AudioClip ready;
	public AudioClip go;
	public AudioClip lastBonus;
	public AudioClip timeup;
	public AudioClip rankup;
	public AudioClip showSkill;
}

public class SoundController : MonoBehaviour {
	
	/// <summary>
	/// Set in Awake, so the most recently awakened controller is the one Instance returns.
	/// </summary>
	static SoundController instance;
	
	public enum BGMType{NONEGAMEPLAY, GAMEPLAY};
	public enum SFXType{BOMB, THUNDER, RIGHTCARD, WRONGCARD, SELECTCARD, BUYITEM,
						FULLSKILL, HINTSKILL, SCOREBONUS, ADDTIMESKILL, SPAWNBOMB,
						GAMEOVER, LASTTENSEC, THUNDERALL, USEHEART, LEVELUP,
						READY, GO, LASTBONUS, TIMEUP, RANKUP, SHOWSKILL};
	
	/// <summary>
	/// Compared with bgmSound.isPlaying in PlayBGM so that asking for the track already playing
	/// does not restart it.
	/// </summary>
	BGMType currentBGMType;
	public AudioSource bgmSound;
	
	public AudioSource foregroundSoud;
	
	/// <summary>
	/// Round-robin pool: each play takes the head source and moves it to the tail.
	/// </summary>
	public List<AudioSource> sfxSoundList = new List<AudioSource>();
	public AudioSource lastTenSecAnimalSound;
	
	public SfxData sfxData;
	public List<AudioClip> bgmList = new List<AudioClip>();
	
	float bgmSoundVolume=1.0f;
	public float BgmSoundVolume{
		get{
			return bgmSoundVolume;
		}
		set{
			bgmSoundVolume = value;
		}
	}
	Dictionary<string,AudioClip> idToAnimalVoiceDic = new Dictionary<string, AudioClip>();
	
	public static SoundController Instance{
		get{
			return instance;
		}
	}
	
	void Awake(){
		instance = this;
	}
	
	void Start () {
		// When no value is stored, ChangeBGMVolume(1.0f) both saves the default and applies it; a
		// stored value reaches bgmSound through PlayBGM below.
		if(PlayerPrefs.HasKey("BGMSound")){
			bgmSoundVolume = PlayerPrefs.GetFloat("BGMSound");
		}else{
			ChangeBGMVolume(1.0f);
		}
		Object[] voiceAudioList = Resources.LoadAll("AnimalVoice");
		// Each loaded object is cast to AudioClip, and Add throws if two clips share a name.
		foreach(AudioClip clip in voiceAudioList){
			idToAnimalVoiceDic.Add(clip.name,clip);
		}
		PlayBGM(BGMType.NONEGAMEPLAY);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public void ChangeBGMVolume(float volume){
		bgmSoundVolume = volume;
		PlayerPrefs.SetFloat("BGMSound",bgmSoundVolume);
		bgmSound.volume = bgmSoundVolume;
	}
	
	public void PlayBGM(BGMType type){
		
		// Skips an empty list, a null first clip, or the same type already playing, so calling
		// PlayBGM(GAMEPLAY) twice keeps the track running uninterrupted.
		if(bgmList.Count==0||bgmList[0]==null||(bgmSound.isPlaying&&currentBGMType==type)){
			return;
		}
		bgmSound.volume = bgmSoundVolume;
		// Resets any speed-up left by SpeedPitch.
		bgmSound.pitch = 1;
		
		switch(type){
		case BGMType.NONEGAMEPLAY:
			bgmSound.clip = bgmList[0];
			break;
		case BGMType.GAMEPLAY:
			bgmSound.clip = bgmList[1];
			break;
		}		
		bgmSound.Play();
		currentBGMType = type;
	}
	
	public void SpeedPitch(){
		bgmSound.pitch = 1.5f;
	}
	
	public void ResetPitch(){
		bgmSound.pitch = 1f;
	}
	
	public void StopBGM(){
		bgmSound.Stop();
	}
	
	public void PlaySFX(SFXType type){
		
		// With three pooled sources, the fourth call reuses the first one, cutting off its clip if
		// it is still sounding.
		AudioSource sfxSound = sfxSoundList[0];
		sfxSoundList.RemoveAt(0);
		sfxSoundList.Add(sfxSound);
		
		sfxSound.volume = NGUITools.soundVolume;
		sfxSound.loop = false;
		
		switch(type){
		case SFXType.ADDTIMESKILL:
			sfxSound.clip = sfxData.addTimeSkill;
			break;
		case SFXType.BOMB:
			sfxSound.clip = sfxData.bomb;
			break;
		case SFXType.BUYITEM:
			sfxSound.clip = sfxData.buyItem;
			break;
		case SFXType.FULLSKILL:
			sfxSound.clip = sfxData.fullSkill;
			break;
		case SFXType.GAMEOVER:
			sfxSound.clip = sfxData.gameOver;
			break;
		case SFXType.HINTSKILL:
			sfxSound.clip = sfxData.hintSkill;
			break;
		case SFXType.LASTTENSEC:
			// LASTTENSEC is the only effect that loops, so it keeps playing until StopSFX stops
			// it.
			sfxSound.loop = true;
			sfxSound.clip = sfxData.last10Sec;
			break;
		case SFXType.RIGHTCARD:
			// Integer Random.Range excludes the upper bound, so a list of 3 yields index 0, 1 or
			// 2.
			sfxSound.clip = sfxData.rightCardList[Random.Range(0,sfxData.rightCardList.Count)];
			break;
		case SFXType.SCOREBONUS:
			sfxSound.clip = sfxData.scoreBonus;
			break;
		case SFXType.SELECTCARD:
			sfxSound.clip = sfxData.selectCard;
			break;
		case SFXType.SPAWNBOMB:
			sfxSound.clip = sfxData.spawnBombSkill;
			break;
		case SFXType.THUNDER:
			sfxSound.clip = sfxData.thunder;
			break;
		case SFXType.THUNDERALL:
			sfxSound.clip = sfxData.thunderAll;
			break;
		case SFXType.WRONGCARD:
			sfxSound.clip = sfxData.wrongCard;
			break;
		case SFXType.USEHEART:
			sfxSound.clip = sfxData.useHeart;
			break;
		case SFXType.LEVELUP:
			sfxSound.clip = sfxData.levelup;
			break;
		case SFXType.READY:
			sfxSound.clip = sfxData.ready;
			break;
		case SFXType.GO:
			sfxSound.clip = sfxData.go;
			break;
		case SFXType.LASTBONUS:
			sfxSound.clip = sfxData.lastBonus;
			break;
		case SFXType.TIMEUP:
			sfxSound.clip = sfxData.timeup;
			break;
		case SFXType.RANKUP:
			sfxSound.clip = sfxData.rankup;
			break;
		case SFXType.SHOWSKILL:
			sfxSound.clip = sfxData.showSkill;
			break;
		}
		
		if(sfxSound.clip!=null){
			sfxSound.Play();
		}
	}
	
	public void StopSFX(){
		foreach(AudioSource sfx in sfxSoundList){
			sfx.Stop();
		}
	}
	
	public void PlayLastTenSec(){
		// Returns early while the warning already plays, so repeated calls neither restart it nor
		// stack voices.
		if(foregroundSoud.isPlaying)return;
		foregroundSoud.volume = NGUITools.soundVolume;
		foregroundSoud.clip = sfxData.last10Sec;
		foregroundSoud.loop = true;
		foregroundSoud.Play();
		// The voice plays only if a clip named after the current character plus "_worry" was
		// loaded.
		string animalID = PlayerDataManager.Instance.currentCharacter+"_worry";
		if(idToAnimalVoiceDic.ContainsKey(animalID)){
			lastTenSecAnimalSound.volume = NGUITools.soundVolume;
			lastTenSecAnimalSound.clip = idToAnimalVoiceDic[animalID];
			lastTenSecAnimalSound.loop = true;
			lastTenSecAnimalSound.Play();
		}
	}
	
	public void StopLastTenSec(){
		foregroundSoud.Stop();
		lastTenSecAnimalSound.Stop();
	}
	
	public void PlayAnimalSFX(string id){
		// Animal voices are suppressed while the looping worry voice plays.
		if(lastTenSecAnimalSound.isPlaying){
			return;
		}
		AudioSource sfxSound = sfxSoundList[0];
		sfxSoundList.RemoveAt(0);
		sfxSoundList.Add(sfxSound);
		
		sfxSound.volume = NGUITools.soundVolume;
		sfxSound.loop = false;
		if(id.Contains("right")){
			// Range(1,4) gives 1 to 3, so an id containing "right" gains "_1", "_2" or "_3".
			id+="_"+Random.Range(1,4);
		}
		if(idToAnimalVoiceDic.ContainsKey(id)){
			sfxSound.clip = idToAnimalVoiceDic[id];
		}else{
			// Clearing the clip keeps the reused source from replaying its previous clip when the
			// id is unknown.
			sfxSound.clip = null;
		}
		
		if(sfxSound.clip!=null){
			sfxSound.Play();
		}
	}
	

}
