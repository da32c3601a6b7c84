/*
 * A plain class, created on first use as a single instance, that reads and writes unlock state in
 * PlayerPrefs. It stores flags for full version, all content and all levels, the highest unlocked
 * map level, a level-complete counter, and timestamps for timed unlocks under each item's id. The
 * full_version flag is checked first in most of the checks. Timed unlocks store DateTime.Now.Ticks
 * as a string and count as unlocked for 24 hours. Every Save method calls PlayerPrefs.Save
 * straight away.
 */
using System;
using UnityEngine;

/// <summary>
/// Helper for unlock things
/// </summary>
public class UnlockManager
{
    static UnlockManager m_instance;
    /// <summary>
    /// Init loads this static value (1 when nothing is stored) and SaveCurrentlv writes it back.
    /// </summary>
    public static int currentLv = 1;
    public static string full_version = "full_version";
    public static string all_content = "all_content";
    public static string all_level = "all_level";
    public static string no_ads = "no_ads";
    
    public const string Level1 = "Level1";
    public const string Level2 = "Level2";
    public const string Level3 = "Level3";
    public const string Level4 = "Level4";
    public const string Level5 = "Level5";
    public const string Level6 = "Level6";
    public const string Level7 = "Level7";

    public static UnlockManager instance
    {
        get 
        { 
            
            if (m_instance == null)
                m_instance = new UnlockManager();
            
            return m_instance; 
        }
    }

    public void Init()
    {
        currentLv = PlayerPrefs.GetInt("CurrentLv", 1);
    }

    public void SaveCurrentlv()
    {
        PlayerPrefs.SetInt("CurrentLv", currentLv);
        PlayerPrefs.Save();
    }

    public int GetUnlockMapLevel()
    {
        return PlayerPrefs.GetInt("UnlockMapLevel", 1);
    }

    /// <summary>
    /// Only ever raises the stored level: asking for 4 when 6 is stored changes nothing.
    /// </summary>
    public void SetMapLevel(int value)
    {
        if (GetUnlockMapLevel() < value)
        {
            PlayerPrefs.SetInt("UnlockMapLevel", value);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Resets both the map level and currentLv to 1 in a single save.
    /// </summary>
    public void ResetMapLevel()
    {
        PlayerPrefs.SetInt("UnlockMapLevel", 1);
        currentLv = 1;
        PlayerPrefs.SetInt("CurrentLv", currentLv);
        PlayerPrefs.Save();
    }


    /// <summary>
    /// Besides the full_version flag, owning all content, all levels and the ad-removal purchase
    /// together also counts as the full version.
    /// </summary>
    public bool GetUnlockFullVersion()
    {
        if (PlayerPrefs.GetInt(UnlockManager.full_version, 0) == 1)
            return true;

        if (PlayerPrefs.GetInt(UnlockManager.all_content, 0) == 1 && PlayerPrefs.GetInt(UnlockManager.all_level, 0) == 1 && PluginManager.Instance.IsAdRemovedByIAP)
            return true;

        return false;
    }

    public void SaveUnlockFullVersion()
    {
        PlayerPrefs.SetInt(UnlockManager.full_version, 1);
        PlayerPrefs.Save();
    }

    public bool GetUnlockAllContent()
    {
        if (PlayerPrefs.GetInt(UnlockManager.full_version, 0) == 1)
            return true;

        if (PlayerPrefs.GetInt(UnlockManager.all_content, 0) == 1 )
            return true;

        return false;
    }

    public void SaveUnlockAllContent()
    {
        PlayerPrefs.SetInt(UnlockManager.all_content, 1);
        PlayerPrefs.Save();
    }

    public bool GetUnlockAllLevel()
    {
        if (PlayerPrefs.GetInt(UnlockManager.full_version, 0) == 1)
            return true;

        if (PlayerPrefs.GetInt(UnlockManager.all_level, 0) == 1)
            return true;

        return false;
    }

    public void SaveUnlockAllLevel()
    {
        PlayerPrefs.SetInt(UnlockManager.all_level, 1);
        PlayerPrefs.Save();
    }

    public bool GetMapSceneUnlockStatus(string id)
    {
        if(GetUnlockFullVersion())
            return true;

        if(GetUnlockAllLevel())
            return true;

        // Reads the id as an int flag, as SaveMapSceneUnlocked writes it, unlike the timestamp ids
        // below.
        return PlayerPrefs.GetInt(id,0) > 0;
    }

    public void SaveMapSceneUnlocked(string id)
    {
        PlayerPrefs.SetInt(id, 1);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Reads the timestamp that SaveById writes under the same id.
    /// </summary>
    public bool GetVedioStatueByID(string id)
    {
        if (PlayerPrefs.GetInt(UnlockManager.full_version, 0) == 1)
            return true;

        if (PlayerPrefs.GetInt(UnlockManager.all_level, 0) == 1)
            return true;

        if (PlayerPrefs.HasKey(id))
        {
            
            var ticks = long.Parse(PlayerPrefs.GetString(id));
            // Ticks are 100-nanosecond units, so multiplying by 0.0000001 gives seconds and
            // dividing by 3600 gives hours. A stamp saved 30 hours ago gives 30, so the unlock has
            // expired; one from 23 hours ago still counts. long.Parse throws if the stored string
            // is not a number.
            if ((DateTime.Now.Ticks-ticks)*0.0000001f/3600f < 24)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Checks in this order: full version, then the icon's shop type with the matching purchase
    /// flag, then a video unlock stamp less than 24 hours old, as written by SaveSideIconUnlock.
    /// </summary>
    public bool GetSideIconUnlockStatus(ToolIconButton icon)
    {
        if (PlayerPrefs.GetInt(UnlockManager.full_version, 0) == 1)
            return true;

        if (icon.iapShopType == IapPopUp.IapShopType.Full_Decora && PlayerPrefs.GetInt(UnlockManager.all_content, 0) == 1)
            return true;

        if (icon.iapShopType == IapPopUp.IapShopType.Full_Level && PlayerPrefs.GetInt(UnlockManager.all_level, 0) == 1)
            return true;

        if (icon.lockType == ToolIconButton.LockType.Video)
        {
            if(!String.IsNullOrEmpty(icon.id))
            {
                if(PlayerPrefs.HasKey(icon.id))
                {
                    var ticks = long.Parse(PlayerPrefs.GetString(icon.id));
                    if ((DateTime.Now.Ticks-ticks)*0.0000001f/3600f < 24)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    public void SaveSideIconUnlock(ToolIconButton icon)
    {
        // An empty id stores nothing, so such an icon can never pass the video check.
        if (!String.IsNullOrEmpty(icon.id))
        {
            PlayerPrefs.SetString(icon.id, DateTime.Now.Ticks.ToString());
            PlayerPrefs.Save();
        }
    }

    public void SaveById(string id)
    {
        if (!string.IsNullOrEmpty(id))
        {
            PlayerPrefs.SetString(id, DateTime.Now.Ticks.ToString());
            PlayerPrefs.Save();
        }
    }

    //---------------skill unlock----------------------
    public bool GetToolUnlockStatus(BaseTool icon)
    {
        if (PlayerPrefs.GetInt(UnlockManager.full_version, 0) == 1)
            return true;

        if (PlayerPrefs.GetInt(UnlockManager.all_level, 0) == 1)
            return true;

        // Apart from the two flags, only a video-locked tool can unlock, through a stamp under its
        // id that is less than 24 hours old.
        if (icon.lockType == BaseTool.LockType.Video)
        {
            if (!String.IsNullOrEmpty(icon.id))
            {
                if (PlayerPrefs.HasKey(icon.id))
                {
                    var ticks = long.Parse(PlayerPrefs.GetString(icon.id));
                    if ((DateTime.Now.Ticks - ticks) * 0.0000001f / 3600f < 24)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    public void SaveToolUnlock(BaseTool icon)
    {
        if (!String.IsNullOrEmpty(icon.id))
        {
            PlayerPrefs.SetString(icon.id, DateTime.Now.Ticks.ToString());
            PlayerPrefs.Save();
        }
    }
    //rate us
    public void SaveRateused()
    {
        PlayerPrefs.SetInt("rate_us",1);
        PlayerPrefs.Save();
    }

    public bool GetRateused()
    {
        // With no stored value GetInt returns 0, so this reads false until SaveRateused has run.
        return PlayerPrefs.GetInt("rate_us") == 1;
    }

    public void SaveLvCompleteCount()
    {
        // Reads and then writes the count, starting from 0 when the key is missing.
        PlayerPrefs.SetInt("lv_complete_count", GetLvCompleteCount() + 1);
        PlayerPrefs.Save();
    }

    public void ResetLvCompleteCount()
    {
        PlayerPrefs.SetInt("lv_complete_count", 0);
        PlayerPrefs.Save();
    }

    public int GetLvCompleteCount()
    {
        return PlayerPrefs.GetInt("lv_complete_count", 0);
    }
}
