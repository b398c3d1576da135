/*
 * Singleton holding the background music and one-shot clips. Awake registers the instance,
 * subscribes to wave events and fetches the music AudioSource; Start can begin free-roam music.
 * "NextWave" switches to the Combat track and "FreeRoamMusic" switches back. UI and weapon sounds
 * play as one-shots through PlayClipAtPoint, using UIVolume and FXVolume.
 */
using UnityEngine;

public class HRDSoundManager : SimpleSingleton<HRDSoundManager> {
	
	[Header("BG Music")]
	public AudioClip FreeRoam;
	public AudioClip Combat;
	[Header("UI Sounds")]
	public AudioClip Click;
	public AudioClip MainMenu;
	[Header("Weapon Sounds Effect")]
	public AudioClip Player_AssaultRifle;
	public AudioClip Player_SniperRifle;
	public AudioClip Player_Shotgun;
	public AudioClip Enemy_AssaultRifle;
	public AudioClip Enemy_SniperRifle;
	public AudioClip Enemy_Shotgun;
	public AudioClip Turret;
	public AudioClip Explosion;

	public bool AutoPlayBGMusic;

	public float UIVolume;
	
	public float FXVolume;
	/// <summary>
	/// Fetched in Awake; Start, MusicVolume and the event handlers all depend on Awake having run
	/// first.
	/// </summary>
	AudioSource audioSource;
	
	// Use this for initialization
	void Start () {
		if(AutoPlayBGMusic){
			audioSource.clip = FreeRoam;
			audioSource.Play();
		}
	}
	
	public float MusicVolume
	{
		get{
			return audioSource.volume;
		}
		set{
			audioSource.volume = value;
		}
	}
	
    void Awake()
    {
		InitSingleton();
        Core.SubscribeEvent("NextWave", new Core.GameEvent(OnNextWave));
        Core.SubscribeEvent("FreeRoamMusic", new Core.GameEvent(OnFreeRoam));
		// Requires an AudioSource on this same object.
		audioSource = GetComponent<AudioSource>();
    }

	void OnDestroy()
    {
		Core.UnsubscribeEvent("NextWave", new Core.GameEvent(OnNextWave));
		Core.UnsubscribeEvent("FreeRoamMusic", new Core.GameEvent(OnFreeRoam));
		UninitSingleton();
	}
    
	// Update is called once per frame
	void Update () {
	
	}
	
	public void Play(UISound sound){
		AudioClip music = null;
		switch(sound){
			case UISound.Click:
				music = Click;
				break;
			case UISound.MainMenu:
				music = MainMenu;
				break;
		}
		// UI clips are played at the main camera's position.
		AudioSource.PlayClipAtPoint(music, Camera.main.transform.position, UIVolume);
	}
	
	public AudioClip GetWeaponSound(WeaponSoundsEffect shoot){
		AudioClip music = null;
		// Values that match no case return null.
		switch(shoot){
			case WeaponSoundsEffect.PlayerAssaultRifle:
				music = Player_AssaultRifle;
				break;
			case WeaponSoundsEffect.PlayerSniperRifle:
				music = Player_SniperRifle;
				break;
			case WeaponSoundsEffect.PlayerShotgun:
				music = Player_Shotgun;
				break;
			case WeaponSoundsEffect.EnemyAssaultRifle:
				music = Enemy_AssaultRifle;
				break;
			case WeaponSoundsEffect.EnemySniperRifle:
				music = Enemy_SniperRifle;
				break;
			case WeaponSoundsEffect.EnemyShotgun:
				music = Enemy_Shotgun;
				break;
			case WeaponSoundsEffect.FXExplosion:
				music = Explosion;
				break;
			case WeaponSoundsEffect.FXTurret:
				music = Turret;
				break;
		}
		return music;
	}
	
	public void Play(WeaponSoundsEffect shoot, Vector3 position){
		AudioClip music = GetWeaponSound(shoot);
		// When no clip maps to the sound, nothing is played.
		if(music)
			AudioSource.PlayClipAtPoint(music, position, FXVolume);
	}
    
	public void ChangeMusic(){
	}
    
    void OnNextWave(object sender, params object[] args)
    {
		// Assigning the clip and calling Play restarts the track from the start, even when the
		// clip is the same one.
		audioSource.clip = Combat;
		audioSource.Play();
    }
    void OnFreeRoam(object sender, params object[] args)
    {
		audioSource.clip = FreeRoam;
		audioSource.Play();
    }
}
