using System.IO;
using System.Text;
using AK.Wwise;
using UnityEngine;

[System.Serializable]
public struct GlobalSettings
{
    public float globalVolume;
    public float effectsVolume;
    public float musicVolume;
    public int vSyncCount;

    public static string GetSettingsDir()
    {
        return Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "Stormrunner");
    }


    public static string GetSettingsPath()
    {
        return Path.Combine(GetSettingsDir(), "settings.json");
    }

    /// <summary>
    /// Volumes default to 1 and vSyncCount to one frame when there is no file. A file that was
    /// read successfully replaces the whole struct, so fields missing from it become 0. A read or
    /// parse failure keeps the defaults.
    /// </summary>
    public static GlobalSettings Load()
    {
        var path = GetSettingsPath();

        var result = new GlobalSettings();

        result.globalVolume = 1f;
        result.effectsVolume = 1f;
        result.musicVolume = 1f;
        result.vSyncCount = 1;
        
        Debug.Log($"Loading settings from {path}");

        if (File.Exists(path))
        {
            try
            {
                result = JsonUtility.FromJson<GlobalSettings>(File.ReadAllText(path));
                Debug.Log("Successfully loaded settings!");
            }
            catch (System.Exception ex)
            {
                Debug.Log("Failed to load settings file: " + ex);
            }
        }
        else
        {
            Debug.Log("No settings file.");
        }

        return result;
    }

    /// <summary>
    /// The RTPCs take 0–100, so the 0–1 volumes are scaled by 100. For example, 0.5 becomes 50.
    /// </summary>
    public void Apply(RTPC globalBus, RTPC musicBus, RTPC sfxBus)
    {
        QualitySettings.vSyncCount = vSyncCount;

        globalBus.SetGlobalValue(globalVolume * 100);
        musicBus.SetGlobalValue(musicVolume * 100);
        sfxBus.SetGlobalValue(effectsVolume * 100);
    }

    /// <summary>
    /// The option values are passed straight to QualitySettings.vSyncCount.
    /// </summary>
    public static DropdownOption<int>[] vsyncOptions =
    {
        new DropdownOption<int>() { text = "Off", value = 0 },
        new DropdownOption<int>() { text = "One Frame (Default)", value = 1 },
        new DropdownOption<int>() { text = "Two Frames", value = 2 },
        new DropdownOption<int>() { text = "Three Frames", value = 3 },
        new DropdownOption<int>() { text = "Four Frames", value = 4 }
    };

    /// <summary>
    /// Async fire and forget This method is a small portion of code that doesn't depend on any
    /// other systems being in a valid state and is instead sort of an atomic operation.
    /// </summary>
    public async void Save()
    {
        var path = GetSettingsPath();

        Debug.Log($"Saving settings to {path}");

        try
        {
            Directory.CreateDirectory(GetSettingsDir());
            await File.WriteAllTextAsync(path, JsonUtility.ToJson(this), Encoding.UTF8);
            Debug.Log("Saved settings successfully!");
        }
        catch (System.Exception ex)
        {
            Debug.LogError("Failed to save settings!");
            Debug.LogError(ex);
        }
    }
}
