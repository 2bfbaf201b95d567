using UnityEngine;


public static class LogoAudioSettings
{
    // Logo audio volume: 1 when both sound effects and BGM are enabled, 0 when either is disabled.
    // Reads raw PlayerPrefs keys only.

    private const string KEY_MASTER = "setting_masterVolume";
    private const string KEY_BGM    = "setting_bgm";

    /// <summary>
    /// Returns the effective Logo audio volume.
    /// 1.0 — sound effects (master volume) and BGM are both enabled.
    /// 0.0 — either master volume or BGM is disabled.
    /// </summary>
    public static float GetEffectiveVolume()
    {
        // A missing key counts as enabled, since the default is 1. Only a stored 0 mutes the logo,
        // and any non-zero value leaves it at full volume.
        bool masterDisabled = PlayerPrefs.GetInt(KEY_MASTER, 1) == 0;
        bool bgmDisabled    = PlayerPrefs.GetInt(KEY_BGM,    1) == 0;

        if (masterDisabled || bgmDisabled)
            return 0f;

        return 1f;
    }
}
