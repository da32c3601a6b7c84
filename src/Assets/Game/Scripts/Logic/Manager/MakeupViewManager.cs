/*
 * Runs the makeup screen. It counts how far each region of three brushed layers (zexia, xiurong,
 * highline) has been painted and fades region sprites and a shared progress bar to match. It also
 * swaps tool textures and the eye sprite, loaded asynchronously from a number at the end of the
 * chosen item's name, and hands the finished makeup object to GameDataManager. Each layer has a
 * paint pass, and a "bi" pass that a region only accepts after its paint pass is marked done. The
 * bar is re-shown on every counted hover and stays up until onProgreeToolEnd hides it.
 */
using WFrame;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 化妆界面view管理器
/// </summary>
public class MakeupViewManager : BaseView
{

    //腮红
    private int[] zexiaCnts = new int[2];
    /// <summary>
    /// Set once per region when a hover arrives after that region's count has reached maxCnt. It
    /// gates the matching bi pass.
    /// </summary>
    private bool[] zexiaSucs = new bool[2];
    /// <summary>
    /// Counts for the bi pass, kept separate from zexiaCnts so the two passes progress
    /// independently.
    /// </summary>
    private int[] zexiabiCnts = new int[2];
    //修容
    private int[] xiurongCnts = new int[6];
    /// <summary>
    /// Same role as zexiaSucs, for the six xiurong regions.
    /// </summary>
    private bool[] xiurongSucs = new bool[6];
    private int[] xiurongbiCnts = new int[6];
    //high line
    private int[] highlineCnts = new int[5];
    /// <summary>
    /// Same role as zexiaSucs, for the five highline regions.
    /// </summary>
    private bool[] highlineSucs = new bool[5];
    private int[] highlinebiCnts = new int[5];

    /// <summary>
    /// Its first child's Image fill amount shows the total progress of the layer being brushed.
    /// </summary>
    public GameObject m_progressBg;//进度条

    public SpriteRenderer eyes; // 眼睛

    /// <summary>
    /// The onChange* handlers replace sourceTex on these tools with the texture of a loaded sprite.
    /// </summary>
    public MakeupTool eyebrowTool;
    public MakeupTool eyelinerTool;
    public MakeupTool eyeshadowTool;
    public MakeupTool eyelashTool;
    public MakeupTool blusherTool;
    //口红
    public MakeupTool lipstickTool;
    public MakeupTool mutilLipstickTool;

    public GameObject makeup; // 整体化妆
    public GameObject hair; // 整体头发
    /// <summary>
    /// Indexed by page number. onPageChange walks indices 0 to 7, so the array needs at least eight
    /// entries; entries may be null.
    /// </summary>
    public RectTransform[] toolboxs; // 工具箱

    /// <summary>
    /// Vector3.zero means a box's home position has not been recorded yet. onPageChange fills each
    /// slot the first time that page is shown.
    /// </summary>
    private Vector3[] toolBoxPos = new Vector3[] {Vector3.zero,Vector3.zero ,Vector3.zero,Vector3.zero ,Vector3.zero,Vector3.zero ,Vector3.zero,Vector3.zero };

    /// <summary>
    /// Lets onGameSuccess know whether to apply the default eyes.
    /// </summary>
    private bool isChangeEyes = false; // 眼睛是否已经替换

    /// <summary>
    /// Kept as a float so count / maxCnt divides as floats. Each hover adds 3, so a region's count
    /// goes 0, 3 … 69, and the 24th hover brings it to 72.
    /// </summary>
    private float maxCnt = 70;

    /// <summary>
    /// Kills the tweens on every box before restoring its recorded position, because a running jump
    /// tween would otherwise keep moving it. Only then does it prepare and animate the current
    /// page's box.
    /// </summary>
    public void onPageChange(PageView page)
    {
        for (int i = 0; i < 8;++i)
        {
            var toolBox = toolboxs[i];
            if(toolBox != null)
            {
                toolBox.DOKill();
                if(toolBoxPos[i] != Vector3.zero)
                {
                    toolBox.localPosition = toolBoxPos[i];
                }
            }
            
        }

        // A null box at the current page skips recording and animation.
        var index = page.currentPage;
        var curBox = toolboxs[index];
        if(curBox == null)
        {
            return;
        }
        // Records the resting position only while the box is untouched, so later jumps always
        // restart from the same spot.
        if(toolBoxPos[index] == Vector3.zero)
        {
            toolBoxPos[index] = curBox.localPosition;
        }
        curBox.localPosition = toolBoxPos[index];

        // Starts the jump on a box that has just been reset to its home position.
        MakeupPageManager.Instance.uiController.jumpTool(curBox, 1f);
    }


    public void onHoverZexia(CollisionTriggerTool tool)
    {
        // Collider names must be numeric and 1-based, so "1" maps to slot 0. int.Parse throws on
        // any other name.
        var index = int.Parse(tool.currentCollider.name)-1;
        print(index);
        // While below maxCnt, each hover raises the count by 3 and fades the region in to count /
        // maxCnt, for example 30 / 70 ≈ 0.43 alpha.
        if (zexiaCnts[index] < maxCnt)
        {
            zexiaCnts[index] += 3;
            float progress = zexiaCnts[index] / maxCnt;
            var img = tool.currentCollider.GetComponent<SpriteRenderer>();
            img.DOKill();
            img.DOFade(progress, 0.1f);

            // Total progress is the sum of all counts over regions × maxCnt. With counts 30 and 0
            // this gives 30 / 140 ≈ 0.21.
            int cnt = 0;
            float max = 0;
            for (int i = 0; i < zexiaCnts.Length; i++)
            {
                cnt += zexiaCnts[i];
                max += maxCnt;
            }
            progress = cnt / max;
            m_progressBg.SetActive(true);
            var img2 = m_progressBg.transform.GetChild(0).GetComponent<Image>();
            img2.DOKill();
            // Values at or below 1% are applied with zero duration, so the bar snaps rather than
            // tweens.
            if (progress > 0.01f) img2.DOFillAmount(progress, 0.1f);
            else img2.DOFillAmount(progress, 0f);
        }
        else if (!zexiaSucs[index])
        {
            zexiaSucs[index] = true;
            // Fades out the sprite found at child 0 of the collider's child 0.
            tool.currentCollider.transform.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>().DOFade(0, 0.2f);
            AudioManager.Instance.PlaySoundEffect("UI/shiny");
            MakeupPageManager.Instance.quanpingsmallParticle.Play(); //此处全屏黄色方形小塑粒
        }
    }

    /// <summary>
    /// A region accepts this pass only after zexiaSucs is set for it. Its sprite is faded toward
    /// zero as 1 − count / maxCnt.
    /// </summary>
    public void onHoverZexiabi(CollisionTriggerTool tool)
    {
        var index = int.Parse(tool.currentCollider.name) - 1;
        if (zexiaSucs[index]&&zexiabiCnts[index] < maxCnt)
        {
            zexiabiCnts[index] += 3;
            float progress = zexiabiCnts[index] / maxCnt;
            var img = tool.currentCollider.GetComponent<SpriteRenderer>();
            img.DOKill();
            img.DOFade(1-progress, 0.1f);

            int cnt = 0;
            float max = 0;
            for (int i = 0; i < zexiabiCnts.Length; i++)
            {
                cnt += zexiabiCnts[i];
                max += maxCnt;
            }
            progress = cnt / max;
            m_progressBg.SetActive(true);
            var img2 = m_progressBg.transform.GetChild(0).GetComponent<Image>();
            img2.DOKill();
            if (progress > 0.01f) img2.DOFillAmount(progress, 0.1f);
            else img2.DOFillAmount(progress, 0f);

            // Fires only on the hover that pushes the total past 98%, by checking that the total
            // before this hover's +3 was still at or below it. With a max of 140, 0.98 × 140 =
            // 137.2, so a move from 135 to 138 triggers it.
            if (progress > 0.98 && (cnt - 3) / max <= 0.98)
            {
                AudioManager.Instance.PlaySoundEffect("UI/shiny");
                MakeupPageManager.Instance.quanpingsmallParticle.Play(); //此处全屏黄色方形小塑粒
            }
        }
    }

    /// <summary>
    /// Same scheme as onHoverZexia, over the six xiurong regions.
    /// </summary>
    public void onHoverXiurong(CollisionTriggerTool tool)
    {
        var index = int.Parse(tool.currentCollider.name) - 1;
        if (xiurongCnts[index] < maxCnt)
        {
            xiurongCnts[index] += 3;
            float progress = xiurongCnts[index] / maxCnt;
            var img = tool.currentCollider.GetComponent<SpriteRenderer>();
            img.DOKill();
            img.DOFade(progress, 0.1f);

            int cnt = 0;
            float max = 0;
            for (int i = 0; i < xiurongCnts.Length; i++)
            {
                cnt += xiurongCnts[i];
                max += maxCnt;
            }
            progress = cnt / max;
            m_progressBg.SetActive(true);
            var img2 = m_progressBg.transform.GetChild(0).GetComponent<Image>();
            img2.DOKill();
            if (progress > 0.01f) img2.DOFillAmount(progress, 0.1f);
            else img2.DOFillAmount(progress, 0f);
        }
        else if (!xiurongSucs[index])
        {
            xiurongSucs[index] = true;
            tool.currentCollider.transform.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>().DOFade(0, 0.2f);
            AudioManager.Instance.PlaySoundEffect("UI/shiny");
            MakeupPageManager.Instance.quanpingsmallParticle.Play(); //此处全屏黄色方形小塑粒
        }
    }

    /// <summary>
    /// Same scheme as onHoverZexiabi, gated per region by xiurongSucs.
    /// </summary>
    public void onHoverXiurongbi(CollisionTriggerTool tool)
    {
        var index = int.Parse(tool.currentCollider.name) - 1;
        if (xiurongSucs[index] && xiurongbiCnts[index] < maxCnt)
        {
            xiurongbiCnts[index] += 3;
            float progress = xiurongbiCnts[index] / maxCnt;
            var img = tool.currentCollider.GetComponent<SpriteRenderer>();
            img.DOKill();
            img.DOFade(1-progress, 0.1f);

            int cnt = 0;
            float max = 0;
            for (int i = 0; i < xiurongbiCnts.Length; i++)
            {
                cnt += xiurongbiCnts[i];
                max += maxCnt;
            }
            progress = cnt / max;
            m_progressBg.SetActive(true);
            var img2 = m_progressBg.transform.GetChild(0).GetComponent<Image>();
            img2.DOKill();
            if (progress > 0.01f) img2.DOFillAmount(progress, 0.1f);
            else img2.DOFillAmount(progress, 0f);

            // Same one-time 98% crossing check. Here the max is 6 × 70 = 420, so the threshold is
            // 411.6.
            if (progress > 0.98 && (cnt - 3) / max <= 0.98)
            {
                AudioManager.Instance.PlaySoundEffect("UI/shiny");
                MakeupPageManager.Instance.quanpingsmallParticle.Play(); //此处全屏黄色方形小塑粒
            }
        }
    }

    /// <summary>
    /// Same scheme as onHoverZexia, over the five highline regions.
    /// </summary>
    public void onHoverHighLine(CollisionTriggerTool tool)
    {
        var index = int.Parse(tool.currentCollider.name) - 1;
        if (highlineCnts[index] < maxCnt)
        {
            highlineCnts[index] += 3;
            float progress = highlineCnts[index] / maxCnt;
            var img = tool.currentCollider.GetComponent<SpriteRenderer>();
            img.DOKill();
            img.DOFade(progress, 0.1f);

            int cnt = 0;
            float max = 0;
            for (int i = 0; i < highlineCnts.Length; i++)
            {
                cnt += highlineCnts[i];
                max += maxCnt;
            }
            progress = cnt / max;
            m_progressBg.SetActive(true);
            var img2 = m_progressBg.transform.GetChild(0).GetComponent<Image>();
            img2.DOKill();
            if (progress > 0.01f) img2.DOFillAmount(progress, 0.1f);
            else img2.DOFillAmount(progress, 0f);
        }
        else if (!highlineSucs[index])
        {
            highlineSucs[index] = true;
            // The reward fade here lasts 0.5 s rather than 0.2 s.
            tool.currentCollider.transform.GetChild(0).GetChild(0).GetComponent<SpriteRenderer>().DOFade(0, 0.5f);
            AudioManager.Instance.PlaySoundEffect("UI/shiny");
            MakeupPageManager.Instance.quanpingsmallParticle.Play(); //此处全屏黄色方形小塑粒
        }
    }

    /// <summary>
    /// Same scheme as onHoverZexiabi, gated per region by highlineSucs.
    /// </summary>
    public void onHoverHighLinebi(CollisionTriggerTool tool)
    {
        var index = int.Parse(tool.currentCollider.name) - 1;
        if (highlineSucs[index] && highlinebiCnts[index] < maxCnt)
        {
            highlinebiCnts[index] += 3;
            float progress = highlinebiCnts[index] / maxCnt;
            var img = tool.currentCollider.GetComponent<SpriteRenderer>();
            img.DOKill();
            img.DOFade(1-progress, 0.1f);

            int cnt = 0;
            float max = 0;
            for (int i = 0; i < highlinebiCnts.Length; i++)
            {
                cnt += highlinebiCnts[i];
                max += maxCnt;
            }
            progress = cnt / max;
            m_progressBg.SetActive(true);
            var img2 = m_progressBg.transform.GetChild(0).GetComponent<Image>();
            img2.DOKill();
            if (progress > 0.01f) img2.DOFillAmount(progress, 0.1f);
            else img2.DOFillAmount(progress, 0f);

            // Same crossing check. Here the max is 5 × 70 = 350, so the threshold is 343.
            if (progress > 0.98 && (cnt - 3) / max <= 0.98)
            {
                AudioManager.Instance.PlaySoundEffect("UI/shiny");
                MakeupPageManager.Instance.quanpingsmallParticle.Play(); //此处全屏黄色方形小塑粒
            }
        }
    }

    /// <summary>
    /// Hides the bar that each counted hover makes visible again.
    /// </summary>
    public void onProgreeToolEnd()
    {
        m_progressBg.SetActive(false);
    }

    /// <summary>
    /// The number after the last "_" in the item name picks the sprite, so "eyes_3" loads 3.png. A
    /// null item or a suffix of 0 falls back to 1. The flag is set before the load starts.
    /// </summary>
    public void changeEyesItem(RectTransform item)
    {
        isChangeEyes = true;
        var type = 1;
        if (item != null)
        {
            // If the name has no "_", LastIndexOf returns −1 and the whole name is parsed.
            type = int.Parse(item.name.Substring(item.name.LastIndexOf("_") + 1));
        }
        if (type == 0) type = 1;


        // The sprite is applied in the callback when the asynchronous load completes, not when
        // this method returns.
        StartCoroutine(AssetKit.LoadSpriteAsync("Assets/Game/Scenes/MakeupPage/Sprites/Image/eyes/" + type + ".png", delegate (Sprite spt)
        {
            eyes.sprite = spt;
            // Replaces the shared sound list with 17 clips before a random one is played.
            GamePageManager.gamePageInstance.SetSounds(new string[] { "Hair/random/1", "Hair/random/2", "Hair/random/3", "Hair/random/4", "Hair/random/5", "Hair/random/6", "Hair/random/7", "Hair/random/8", "Hair/random/9", "Hair/random/10", "Hair/random/11", "Hair/random/12", "Hair/random/13", "Hair/random/14", "Hair/random/15", "Hair/random/16", "Hair/random/17" });
            GamePageManager.gamePageInstance.PlayRandomSound(0, false);
            AudioManager.Instance.PlaySoundEffect("UI/shiny");
            MakeupPageManager.Instance.quanpingsmallParticle.Play(); //此处全屏黄色方形小塑粒
        }));
    }

    /// <summary>
    /// Parses the name suffix like changeEyesItem, but has no null or zero fallback, so item must
    /// be non-null with a numeric suffix.
    /// </summary>
    public void onChangeEyebrow(RectTransform item)
    {
        var type = int.Parse(item.name.Substring(item.name.LastIndexOf("_") + 1));
        StartCoroutine(AssetKit.LoadSpriteAsync("Assets/Game/Scenes/MakeupPage/Sprites/Image/eyebrow/" + type + ".png", delegate (Sprite spt)
        {
            // The tool receives the sprite's texture, not the sprite itself.
            eyebrowTool.sourceTex = spt.texture;
            GamePageManager.gamePageInstance.SetSounds(new string[] { "Hair/random/1", "Hair/random/2", "Hair/random/3", "Hair/random/4", "Hair/random/5", "Hair/random/6", "Hair/random/7", "Hair/random/8", "Hair/random/9", "Hair/random/10", "Hair/random/11", "Hair/random/12", "Hair/random/13", "Hair/random/14", "Hair/random/15", "Hair/random/16", "Hair/random/17" });
            GamePageManager.gamePageInstance.PlayRandomSound(0, false);
        }));
    }

    /// <summary>
    /// Same pattern as onChangeEyebrow, loading from the eyeshadow folder.
    /// </summary>
    public void onChangeEyeshadow(RectTransform item)
    {
        var type = int.Parse(item.name.Substring(item.name.LastIndexOf("_") + 1));
        StartCoroutine(AssetKit.LoadSpriteAsync("Assets/Game/Scenes/MakeupPage/Sprites/Image/eyeshadow/" + type + ".png", delegate (Sprite spt)
        {
            eyeshadowTool.sourceTex = spt.texture;
            GamePageManager.gamePageInstance.SetSounds(new string[] { "Hair/random/1", "Hair/random/2", "Hair/random/3", "Hair/random/4", "Hair/random/5", "Hair/random/6", "Hair/random/7", "Hair/random/8", "Hair/random/9", "Hair/random/10", "Hair/random/11", "Hair/random/12", "Hair/random/13", "Hair/random/14", "Hair/random/15", "Hair/random/16", "Hair/random/17" });
            GamePageManager.gamePageInstance.PlayRandomSound(0, false);
        }));
    }

    /// <summary>
    /// Same pattern as onChangeEyebrow, loading from the eyeliners folder.
    /// </summary>
    public void onChangeEyeliner(RectTransform item)
    {
        var type = int.Parse(item.name.Substring(item.name.LastIndexOf("_") + 1));
        StartCoroutine(AssetKit.LoadSpriteAsync("Assets/Game/Scenes/MakeupPage/Sprites/Image/eyeliners/" + type + ".png", delegate (Sprite spt)
        {
            eyelinerTool.sourceTex = spt.texture;
            GamePageManager.gamePageInstance.SetSounds(new string[] { "Hair/random/1", "Hair/random/2", "Hair/random/3", "Hair/random/4", "Hair/random/5", "Hair/random/6", "Hair/random/7", "Hair/random/8", "Hair/random/9", "Hair/random/10", "Hair/random/11", "Hair/random/12", "Hair/random/13", "Hair/random/14", "Hair/random/15", "Hair/random/16", "Hair/random/17" });
            GamePageManager.gamePageInstance.PlayRandomSound(0, false);
        }));
    }

    /// <summary>
    /// Same pattern as onChangeEyebrow, loading from the eyelash folder.
    /// </summary>
    public void onChangeEyelash(RectTransform item)
    {
        var type = int.Parse(item.name.Substring(item.name.LastIndexOf("_") + 1));
        StartCoroutine(AssetKit.LoadSpriteAsync("Assets/Game/Scenes/MakeupPage/Sprites/Image/eyelash/" + type + ".png", delegate (Sprite spt)
        {
            eyelashTool.sourceTex = spt.texture;
            GamePageManager.gamePageInstance.SetSounds(new string[] { "Hair/random/1", "Hair/random/2", "Hair/random/3", "Hair/random/4", "Hair/random/5", "Hair/random/6", "Hair/random/7", "Hair/random/8", "Hair/random/9", "Hair/random/10", "Hair/random/11", "Hair/random/12", "Hair/random/13", "Hair/random/14", "Hair/random/15", "Hair/random/16", "Hair/random/17" });
            GamePageManager.gamePageInstance.PlayRandomSound(0, false);
        }));
    }

    /// <summary>
    /// Same pattern as onChangeEyebrow, loading from the blushers folder.
    /// </summary>
    public void onChangeBlusher(RectTransform item)
    {
        var type = int.Parse(item.name.Substring(item.name.LastIndexOf("_") + 1));
        StartCoroutine(AssetKit.LoadSpriteAsync("Assets/Game/Scenes/MakeupPage/Sprites/Image/blushers/" + type + ".png", delegate (Sprite spt)
        {
            blusherTool.sourceTex = spt.texture;
            GamePageManager.gamePageInstance.SetSounds(new string[] { "Hair/random/1", "Hair/random/2", "Hair/random/3", "Hair/random/4", "Hair/random/5", "Hair/random/6", "Hair/random/7", "Hair/random/8", "Hair/random/9", "Hair/random/10", "Hair/random/11", "Hair/random/12", "Hair/random/13", "Hair/random/14", "Hair/random/15", "Hair/random/16", "Hair/random/17" });
            GamePageManager.gamePageInstance.PlayRandomSound(0, false);
        }));
    }

    /// <summary>
    /// Starts two separate loads for the same number: the paint texture from lipsticks/1 and the
    /// tool's icon from lipstick_tool/1.
    /// </summary>
    public void onChangeLipstick(RectTransform item)
    {
        var type = int.Parse(item.name.Substring(item.name.LastIndexOf("_") + 1));
        StartCoroutine(AssetKit.LoadSpriteAsync("Assets/Game/Scenes/MakeupPage/Sprites/Image/lipsticks/1/" + type + ".png", delegate (Sprite spt)
        {
            lipstickTool.sourceTex = spt.texture;
            GamePageManager.gamePageInstance.SetSounds(new string[] { "Hair/random/1", "Hair/random/2", "Hair/random/3", "Hair/random/4", "Hair/random/5", "Hair/random/6", "Hair/random/7", "Hair/random/8", "Hair/random/9", "Hair/random/10", "Hair/random/11", "Hair/random/12", "Hair/random/13", "Hair/random/14", "Hair/random/15", "Hair/random/16", "Hair/random/17" });
            GamePageManager.gamePageInstance.PlayRandomSound(0, false);
        }));
        StartCoroutine(AssetKit.LoadSpriteAsync("Assets/Game/Scenes/MakeupPage/Sprites/Image/lipstick_tool/1/" + type + ".png", delegate (Sprite spt)
        {
            // The icon is the Image at child 1 of the tool's child 0.
            lipstickTool.transform.GetChild(0).GetChild(1).GetComponent<Image>().sprite = spt;
        }));
    }

    /// <summary>
    /// Same as onChangeLipstick, but uses the folders numbered 2 and mutilLipstickTool.
    /// </summary>
    public void onChangeMutiLipstick(RectTransform item)
    {
        var type = int.Parse(item.name.Substring(item.name.LastIndexOf("_") + 1));
        StartCoroutine(AssetKit.LoadSpriteAsync("Assets/Game/Scenes/MakeupPage/Sprites/Image/lipsticks/2/" + type + ".png", delegate (Sprite spt)
        {
            mutilLipstickTool.sourceTex = spt.texture;
            GamePageManager.gamePageInstance.SetSounds(new string[] { "Hair/random/1", "Hair/random/2", "Hair/random/3", "Hair/random/4", "Hair/random/5", "Hair/random/6", "Hair/random/7", "Hair/random/8", "Hair/random/9", "Hair/random/10", "Hair/random/11", "Hair/random/12", "Hair/random/13", "Hair/random/14", "Hair/random/15", "Hair/random/16", "Hair/random/17" });
            GamePageManager.gamePageInstance.PlayRandomSound(0, false);
        }));
        StartCoroutine(AssetKit.LoadSpriteAsync("Assets/Game/Scenes/MakeupPage/Sprites/Image/lipstick_tool/2/" + type + ".png", delegate (Sprite spt)
        {
            mutilLipstickTool.transform.GetChild(0).GetChild(1).GetComponent<Image>().sprite = spt;
        }));
    }

    /// <summary>
    /// Makes sure the default eyes are requested if the player never chose any, then hides the
    /// hair. It moves makeup out of this view into this view's parent and marks it
    /// DontDestroyOnLoad, so the object survives scene loads. GameDataManager keeps it for later
    /// pages.
    /// </summary>
    public void onGameSuccess()
    {
        if (!isChangeEyes)
        {
            changeEyesItem(null);
        }
        hair.SetActive(false);
        makeup.transform.parent = this.transform.parent;
        GameObject.DontDestroyOnLoad(makeup);
        GameDataManager.Instance.Makeup = makeup;
    }
}
