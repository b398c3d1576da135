/*
 * Declares the enumerations the game code switches on: network roles and connection states, game
 * and UI states, spawnable entity kinds, weapon, damage and sound categories, interaction states
 * and requirements, and entity behaviour states. Three of them, HRDGameLayer,
 * InteractableRequrement and SyncContext, are marked [Flags] and use power-of-two values, so their
 * members can be combined with bitwise OR. Some values are cast to int when they travel in sync
 * messages, so their explicit numbers matter as well as their names.
 */
using System;

public enum AimControlType {
    Default = 0,
    Mouse = 1,
}

public enum AttackType {
    Unknown = 0,
    Primary = 1,
    Secondary = 2,
    Tertiary = 3,
}

public enum ButtonState {
    Down = 0,
    Pressed = 1,
    Up = 2,
    None = 3,
}

public enum ContactCheck {
    ByTrigger = 0,
    ByCollision = 1,
}

/// <summary>
/// Weapons cast these to int into DamageSyncData.DamageContext; for example, ShotGun is sent as 1
/// and SniperRifle as 2.
/// </summary>
public enum DamageType {
    AssaultRifle = 0,
    ShotGun = 1,
    SniperRifle = 2,
    Boss = 3,
    Heal = 4,
    AreaDamage = 5,
    OneTimeDealtByNPC = 6,
    Missile = 7,
    Environment = 8,
}

public enum DisconnectReason {
    Timeout = 0,
    Gameover = 1,
}

/// <summary>
/// Each value is a single bit, so a weapon's TargetLayers can hold several layers at once; the
/// weapons hand the set to HRDGameUtils.GetCombinedLayer and pass the result to their casts as the
/// layer filter.
/// </summary>
[Flags]
public enum HRDGameLayer {
    Player = 1,
    GoodNPC = 2,
    EnemyNPC = 4,
    Ground = 8,
    Dead = 16,
    Item = 32,
}

public enum HRDGameState {
    Ingame = 0,
    GameOverByDeath = 1,
    GameOverByGeneratorDeplete = 2,
    WinGame = 3,
}

public enum HRDGameStatus {
    NotConnected = 0,
    Connecting = 1,
    Standby = 2,
    Ready = 3,
    InGame = 4,
    GameOver = 5,
}

public enum HRDGameUI {
    StartMenu = 0,
    DialogYesNo = 1,
    LogoIntro = 2,
    LogoAlternate = 3,
    BackStory = 4,
    Disclaimer = 5,
    GameMenu = 6,
    Credits = 7,
    Options = 8,
    LoadScreen = 9,
    PickCharacter = 10,
    Setting = 11,
    WeaponSelection = 12,
    ColorSelection = 13,
    Batch = 14,
}

public enum HRDNetStatus {
    NotConnected = 0,
    Connecting = 1,
    Connected = 2,
    Disconnected = 3,
}

public enum HRDNetType {
    Server = 0,
    Client = 1,
    Lobby = 2,
    LobbyClient = 3,
    LobbyListener = 4,
}

/// <summary>
/// IDs fall in numeric bands with gaps: players 1–3, enemies 11–20, placed friendly structures
/// 31–35, ChargeDrone 41, pickups 61–64.
/// </summary>
public enum HRDSpawnID {
    Unknown = 0,
    Player_Rifle = 1,
    Player_Shotgun = 2,
    Player_Sniper = 3,
    Enemy_SuicideDrone = 11,
    Enemy_BabyDMech = 12,
    Enemy_BossA = 13,
    Enemy_Minion = 14,
    Enemy_Cyborg = 15,
    Enemy_Turret = 16,
    Enemy_Wall = 17,
    Enemy_HalfWall = 18,
    Enemy_Generator = 19,
    Enemy_DMechTank = 20,
    Charge_Port = 31,
    Generator = 32,
    Turret = 33,
    WallFriendly = 34,
    WallSmallFriendly = 35,
    ChargeDrone = 41,
    HealthLevelUp = 61,
    TurretPart = 62,
    WeaponLevelUp = 63,
    HealthRefill = 64,
}

public enum HRDWeaponType {
    AssaultRifle = 0,
    Shotgun = 1,
    SniperRifle = 2,
    ExplosiveDevice = 3,
    Special = 4,
}

public enum InteractState {
    Disabled = 0,
    Enabled = 1,
    Engaged = 2,
    InUse = 3,
    Used = 4,
}

public enum InteractType {
    Turret = 0,
    Generator = 1,
    Wall = 2,
    Deadplayer = 3,
    ChargePort = 4,
    Pickup = 5,
    TurretPart = 6,
}

/// <summary>
/// Bit flags, so one request can name several needs at once; HealthOne to HealthThree and WeaponOne
/// to WeaponThree are separate bits, not a counted level.
/// </summary>
[Flags]
public enum InteractableRequrement {
    None = 0,
    Parts = 1,
    Charge = 2,
    HealthOne = 4,
    HealthTwo = 8,
    HealthThree = 16,
    WeaponOne = 32,
    WeaponTwo = 64,
    WeaponThree = 128,
}

/// <summary>
/// Values are ordered so the weapons can test CurrentLevel &lt; Level.Three and step up with +1;
/// Three is the highest level they reach.
/// </summary>
public enum Level {
    Zero = 0,
    One = 1,
    Two = 2,
    Three = 3,
}

public enum LobbyResponse {
    None = 0,
    ValidLogin = 1,
    InvalidLogin = 2,
    InvalidLoginNameUsed = 3,
    WrongVersion = 4,
    CompatibleVersion = 5,
}

public enum ObjectiveLevel {
    None = 0,
    Done = 1,
    Dormant = 2,
    Strong = 3,
    Absolute = 4,
}

public enum ObjectiveTag {
    AlphaBase = 0,
    BetaBase = 1,
    GrudgeEntity = 2,
    InProximity = 3,
    ChargePort = 4,
    PortalAlphaBase = 5,
}

public enum ServerFreshness {
    Fresh = 0,
    Used = 1,
}

/// <summary>
/// The members are the signs -1 and +1 rather than 0 and 1.
/// </summary>
public enum SpinDirection {
    CCW = -1,
    CW = 1,
}

public enum StateType {
    Unknown = 0,
    Navigate = 1,
    AttackPrimary = 2,
    Interact = 3,
    Dead = 4,
    Engaged = 5,
    AttackSecondary = 6,
    AttackTertiary = 7,
    Idle = 8,
    Revive = 9,
}

/// <summary>
/// No member uses bit 1. Weapons send ServerSim | ClientSim, which is 24 as an int Context, and a
/// minion's kill message adds ServerSync to make 26.
/// </summary>
[Flags]
public enum SyncContext {
    None = 0,
    ServerSync = 2,
    ClientSync = 4,
    ServerSim = 8,
    ClientSim = 16,
}

public enum UIFade {
    In = 0,
    Out = 1,
    None = 2,
}

public enum UISound {
    Click = 0,
    MainMenu = 1,
    Hover = 2,
}

/// <summary>
/// Passed to HRDSoundManager.GetWeaponSound to pick a weapon's audio clip.
/// </summary>
public enum WeaponSoundsEffect {
    PlayerAssaultRifle = 0,
    PlayerSniperRifle = 1,
    PlayerShotgun = 2,
    EnemyAssaultRifle = 3,
    EnemySniperRifle = 4,
    EnemyShotgun = 5,
    FXTurret = 6,
    FXExplosion = 7,
    SubMachineGun = 8,
}

public enum WindmillInstructionType {
    Turning = 0,
    Stationary = 1,
}
