/// <summary>
/// Weapon contract: range, attack start and stop, levels, type.
/// </summary>
public interface iHRDWeapon {

    float AttackRange {
        get;
    }

    void StartAttack();

    void StopAttack();

    void LevelUp();

    void LevelReset();

    HRDWeaponType WeaponType {
        get;
    }
}
