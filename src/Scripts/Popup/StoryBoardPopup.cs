/*
 * Shows a timed storyboard screen: background and text textures are added to the base preload
 * list, assigned in OnStart once loaded, and music plays while a timer closes the popup after
 * soundTime seconds. ShowStoyBoard sets the paths, sound and time on the instance Show returns,
 * before its Start builds the preload list.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

using System.Collections.Generic;
using WFrame;

public class StoryBoardPopup : BasePopUp
{
    public RawImage bg;
    public RawImage txtInfo;

    [HideInInspector]
    public string bgUrl;
    [HideInInspector]
    public string txtInfoUrl;
    [HideInInspector]
    public string sound;
    [HideInInspector]
    public float soundTime;

    /// <summary>
    /// Runs before the base Start sequence, so the two paths join the inherited preLoadTextures
    /// rather than replacing them. Each path is added only when it is not empty.
    /// </summary>
    protected override IEnumerator Start()
    {
        var lstTexture2d = new List<BasePageManager.Asset>(preLoadTextures);
        var asset = new BasePageManager.Asset();
        if (bgUrl != string.Empty)
        {
            asset.path = bgUrl;
            asset.type = BasePageManager.AssetType.Texture2D;
            lstTexture2d.Add(asset);
        }
        if (txtInfoUrl != string.Empty)
        {
            // A new Asset object, so the background entry already in the list is not overwritten.
            asset = new BasePageManager.Asset();
            asset.path = txtInfoUrl;
            asset.type = BasePageManager.AssetType.Texture2D;
            lstTexture2d.Add(asset);
        }
        preLoadTextures = lstTexture2d.ToArray();

        return base.Start();
    }

    protected override void OnStart()
    {
        // Looks up the textures by the same path strings used as preload paths. A path that did
        // not load leaves its image unchanged.
        if (loadedTexture2D.ContainsKey(bgUrl))
        {
            bg.texture = loadedTexture2D[bgUrl];
        }

        if (loadedTexture2D.ContainsKey(txtInfoUrl))
        {
            txtInfo.texture = loadedTexture2D[txtInfoUrl];
            txtInfo.SetNativeSize();
        }

        base.OnStart();
    }

    protected override void OnShow()
    {
        base.OnShow();
        if (sound != string.Empty)
        {
            AudioManager.Instance.PlayMusic(sound);
        }

        // Closes automatically after soundTime seconds. Close cancels this timer so a manual close
        // does not close a second time.
        Invoke("Close", soundTime);
    }

    public static StoryBoardPopup ShowStoyBoard(string bgurl, string txtInfoUrl, string sound, float soundTime)
    {
        var popup = Show<StoryBoardPopup>();
        popup.bgUrl = bgurl;
        popup.txtInfoUrl = txtInfoUrl;
        popup.sound = sound;
        popup.soundTime = soundTime;

        return popup;
    }

    public override void Close()
    {
        CancelInvoke("Close");
        base.Close();
        // Stops only the music started from this popup's sound path.
        AudioManager.Instance.StopMusicByPath(sound);
    }
}
