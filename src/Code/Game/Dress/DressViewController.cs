/*
 * Applies dress choices to the Bones2D armature player. StartGame attaches the makeup object saved
 * in GameDataManager and then restores default clothes and saved hair through resetDressDataView.
 * Icon taps from DressUIController reach onChangeImages or onChangeDiyImage. Both read the item
 * number from the name suffix after "_" and call GameDataManager to swap parts. Each category
 * marks its entry in dones; once all are active the menu's done view is shown. onExitDress takes
 * the makeup off the armature and marks it to survive scene loads.
 */
using UnityEngine;
using Bones2D;
using WFrame;
using UnityEngine.UI;
using UnityEngine.Events;

public class DressViewController : BaseView
{
    public SpriteRenderer[] images;
    public SpriteRenderer[] designImages;
    public GameObject[] dones;
    public GameObject defaultMakeup;
    public Armature player;
    /// <summary>
    /// One spot per category, read with category number minus one, where the popup particle plays.
    /// </summary>
    Vector3[] particlePos = new Vector3[] { new Vector3(-0.53f, 1.7f, 0), new Vector3(-0.77f, -3.28f, 0), new Vector3(-0.77f, -1.59f, 0), new Vector3(-0.77f, 3.28f, 0), new Vector3(-0.77f, 3.28f, 0) };
    //换衣服 
    public void StartGame()
    {
        if (null != GameDataManager.Instance.Makeup)
        {
            GameDataManager.Instance.Makeup.SetActive(true);
            var makeupTrans = player.GetAttachmentByName("makeup").transform;
            // The armature's own makeup mesh is hidden so that only the attached makeup object
            // shows.
            makeupTrans.GetComponent<MeshRenderer>().enabled = false;
            GameDataManager.Instance.Makeup.transform.SetParent(makeupTrans);
            GameDataManager.Instance.Makeup.transform.localPosition = new Vector3(0.044f, -0.853f, 0);
            GameDataManager.Instance.Makeup.transform.localScale = Vector3.one * 0.33f;
            GameDataManager.Instance.Makeup.transform.localRotation = new Quaternion(0, 0, 0, 0);
            // The sorting order is refreshed after reparenting so the makeup draws in line with
            // the armature's other slots.
            GameDataManager.Instance.updateAllSortingForArmature(player);
        }
        resetDressDataView();
    }
    //退出换衣服
    public void onExitDress()
    {
        if (GameDataManager.Instance.Makeup != null)
        {
            // Reparenting off the armature before DontDestroyOnLoad lets the makeup object survive
            // leaving this scene.
            GameDataManager.Instance.Makeup.transform.parent = this.transform.parent;
            GameObject.DontDestroyOnLoad(GameDataManager.Instance.Makeup);
        }
    }

    void OnClick(SpriteLayerInputManager.TouchEvent evt)
    {
        print(evt.pressObject.name);
        // A tap on the body closes the sidebar. Taps on any other object are only printed.
        if (evt.pressObject.name == "body")
        {
            DressPageManager.Instance.uIController.hideSidebar();
        }
    }
    //重置之前的数据
    public void resetDressDataView()
    {

        // Top, skirt, shoe and sock return to item 1 and headwear to item 0 before saved hair is
        // applied.
        GameDataManager.Instance.changeTop(player, 1, true);
        GameDataManager.Instance.changeSkirt(player, 1, true);
        GameDataManager.Instance.changeShoe(player, 1, true);
        GameDataManager.Instance.changeSock(player, 1, true);
        GameDataManager.Instance.changeHeadwear(player, 0, true);
        var path = GameDataManager.Instance.getDatasByKey(GameDataManager.SaveKey.hair).path;
        var hairIndex = 0;
        if (path != null)
        {
            var last = path.LastIndexOf("/");
            var last2 = path.LastIndexOf(".");
            // The hair number is the text between the last "/" and the last ".", so a path ending
            // "/3.png" gives 3; a path without that shape makes int.Parse throw.
            var hair0 = int.Parse(path.Substring(last + 1, last2 - last - 1));
            hairIndex = hair0;
            var x = "Assets/Game/Scenes/Dressup/Sprites/hair/hair/" + hair0 + ".png";
            print(x);
            StartCoroutine(AssetKit.LoadTextureAsync(x, (t) =>
             {
                 player.ChangeSpriteFrame("hair-1", t);
             }));
        }
        path = GameDataManager.Instance.getDatasByKey(GameDataManager.SaveKey.hair_f).path;
        if (path != null)
        {
            var last = path.LastIndexOf("/");
            var last2 = path.LastIndexOf(".");
            var hair_f0 = int.Parse(path.Substring(last + 1, last2 - last - 1));
            var x = "Assets/Game/Scenes/Dressup/Sprites/hair/hair_f/" + hair_f0 + ".png";
            print(x);
            StartCoroutine(AssetKit.LoadTextureAsync(x, (t) =>
            {
                player.ChangeSpriteMesh("hair-0", t);
            }));
        }
        else
        {
            // With no saved front hair, a nonzero back-hair choice loads dot.png into "hair-0";
            // hair index 0 keeps what is there.
            if (hairIndex != 0)
            {
                var x = "Assets/Game/Scenes/Dressup/Sprites/dot.png";
                StartCoroutine(AssetKit.LoadTextureAsync(x, (t) =>
                {
                    player.ChangeSpriteMesh("hair-0", t);
                }));
            }
        }
    }

    //设定自己的icon
    public void onChangeDiyImage(RectTransform item)
    {
        GameDataManager.Instance.isChangeDress = true;
        // The regular outfit is reset first so a design is laid over the defaults, not over
        // earlier picks.
        resetDressDataView();
        var t = int.Parse(item.name.Substring(item.name.LastIndexOf("_") + 1));
        // Design 0 shows the first two design sprites and clears their two saved keys with null.
        if (t == 0)
        {
            designImages[0].gameObject.SetActive(true);
            designImages[1].gameObject.SetActive(true);
            GameDataManager.Instance.setValueByKey(GameDataManager.Instance.m_desiginKey[0], null);
            GameDataManager.Instance.setValueByKey(GameDataManager.Instance.m_desiginKey[1], null);
        }
        else
        {
            for (int i = 0; i < 5; i++)
            {
                designImages[i].sprite = item.GetChild(i).GetComponent<Image>().sprite;
                // Design t uses list entries t*5 to t*5+4; for t = 2 these are entries 10 to 14,
                // the same rows initDiyIcon shows.
                var isVisible = GameDataManager.Instance.getDesignDataList()[t * 5 + i].isVisible;
                designImages[i].gameObject.SetActive(isVisible);
                //传值 
                GameDataManager.Instance.setValueByKey(GameDataManager.Instance.m_desiginKey[i], GameDataManager.Instance.getDesignDataList()[t * 5 + i].path, isVisible);
            }
            DressPageManager.Instance.quanpingsmallParticle.transform.position = Vector3.zero;
            DressPageManager.Instance.quanpingsmallParticle.Play();
            AudioManager.Instance.PlaySoundEffect("UI/shiny");
        }
    }
    //设定icon
    public void onChangeImages(RectTransform item)
    {
        GameDataManager.Instance.isChangeDress = true;
        // The category comes from the parent panel's name, and the item from the name suffix.
        var idx = int.Parse(item.parent.name);
        var t = int.Parse(item.name.Substring(item.name.LastIndexOf("_") + 1));
        switch (idx)
        {
            case 1:
                // Category 1 changes top and skirt together, shifted by one, so an icon ending
                // "_3" selects item 4; other categories pass t unchanged.
                GameDataManager.Instance.changeTop(player, t + 1, true);
                GameDataManager.Instance.changeSkirt(player, t + 1, true);
                break;
            case 2:
                GameDataManager.Instance.changeShoe(player, t, true);
                break;
            case 3:
                GameDataManager.Instance.changeSock(player, t, true);
                break;
            case 4:
                GameDataManager.Instance.changeEarring(player, t, true);
                break;
            case 5:
                GameDataManager.Instance.changeHeadwear(player, t, true);
                break;
        }
        showDone(idx);
        playRSoundAndParticle(particlePos[idx - 1], idx);
    }
    //设完后  显示面板
    void showDone(int type)
    {
        // type is 1-based and also indexes dones, so dones needs at least five entries.
        dones[type - 1].gameObject.SetActive(true);
        var flag = true;
        foreach (var item in dones)
        {
            if(!item.activeSelf)
            {
                flag = false;
                break;
            }
        }
        // The done view is triggered on every change made after all entries are active, not only
        // the first time.
        if (flag)
        {
            DressPageManager.Instance.menuController.showDone();
        }
    }
    void playRSoundAndParticle(Vector3 pos, int type)
    {

        if (type <= 2)
        {
            AudioManager.Instance.PlaySoundEffect("UI/shiny");
            var v = DressPageManager.Instance.popupParticle;
            v.transform.localPosition = pos;
             
            v.Play();
        }
        else
        {
            AudioManager.Instance.PlaySoundEffect("UI/shiny");
            var h = DressPageManager.Instance.popupParticle;
            h.transform.localPosition = pos;
            h.Play();
        }
        // Registers the 17 hair clip names with GamePageManager, then asks it to play one through
        // PlayRandomSound.
        GamePageManager.gamePageInstance.SetSounds(new string[]{ "Hair/random/1" , 
    "Hair/random/2" , 
    "Hair/random/3" , 
    "Hair/random/4" , 
    "Hair/random/5" , 
    "Hair/random/6" , 
    "Hair/random/7" , 
    "Hair/random/8" , 
    "Hair/random/9" , 
    "Hair/random/10" , 
    "Hair/random/11" , 
    "Hair/random/12" , 
    "Hair/random/13" , 
    "Hair/random/14" , 
    "Hair/random/15" , 
    "Hair/random/16" , 
    "Hair/random/17"});
        GamePageManager.gamePageInstance.PlayRandomSound(0);
    }
}
