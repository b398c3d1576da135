/*
 * Checks that HRDGameUtils.SaveSettings and LoadSettings carry every settings field through the
 * file, and that LoadSettings keeps the current settings object when the file is missing or holds
 * cut-off XML. Path reads the private static _SettingsPath of HRDGameUtils by reflection and joins
 * it to persistentDataPath.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

public class Settings
{
    /// <summary>The settings file under persistentDataPath, as HRDGameUtils names it.</summary>
    string Path
    {
        // If no such field exists, GetField gives null and this getter throws.
        get { return Application.persistentDataPath + "/" + typeof(HRDGameUtils).GetField("_SettingsPath", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
    }

    [Fact]
    public void J27_SettingsSurviveSaveAndLoad()
    {
        var id = Guid.NewGuid();
        HRDGameUtils.Settings = new HRDGameSettings { Nickname = "Rook", LastWeapon = HRDWeaponType.Shotgun, LastColor = HRDColorID.Green, LastMatchID = id, MasterVolume = 0.3f, MusicVolume = 0.2f, SoundFXVolume = 0.1f };
        HRDGameUtils.SaveSettings();
        // A blank object replaces the settings, so the load has to fill every value from the file.
        HRDGameUtils.Settings = new HRDGameSettings();
        HRDGameUtils.LoadSettings();

        var s = HRDGameUtils.Settings;
        Assert.Equal(("Rook", HRDWeaponType.Shotgun, HRDColorID.Green, id), (s.Nickname, s.LastWeapon, s.LastColor, s.LastMatchID));
        Assert.Equal((0.3f, 0.2f, 0.1f), (s.MasterVolume, s.MusicVolume, s.SoundFXVolume));
    }

    [Fact]
    public void J27_MissingOrBrokenFileKeepsSettings()
    {
        var kept = new HRDGameSettings { Nickname = "Kept" };
        // File.Delete does nothing if the file is already absent.
        File.Delete(Path);
        HRDGameUtils.Settings = kept;
        HRDGameUtils.LoadSettings();
        Assert.Same(kept, HRDGameUtils.Settings);

        // An unclosed element makes the XML unreadable.
        File.WriteAllText(Path, "<HRDGameSettings><Nickname>");
        HRDGameUtils.LoadSettings();
        Assert.Same(kept, HRDGameUtils.Settings);
    }
}
