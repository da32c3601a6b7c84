/*
 * Runs the dress-up sidebar: Start builds five hidden icon panels (dress, shoe, sock, earring,
 * headwear) under m_iconsContent, and each panel sends taps to the view controller's
 * onChangeImages. StartGame slides the bench in and then opens category 1. showSidebarByIndex
 * highlights a bench slot, moves and scales the model, and hands a panel to showSidebar.
 * showSidebar first returns any panel already shown to the icon pool, so the sidebar holds one
 * panel at a time. initDiyIcon fills panel 0 with saved designs in rows of five.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;
using WFrame;

public class DressUIController : MonoBehaviour
{
    public RectTransform sidebar;
    public RectTransform m_sidebarContent;
    public RectTransform m_iconsContent;
    public RectTransform m_benchContent;
    public Transform modelContainer;

    /// <summary>
    /// One slot per category, indexed by category number minus one; Start fills slots 0 to 4, so
    /// later loops must skip empty slots.
    /// </summary>
    RectTransform[] m_sidebarIcons = new RectTransform [6];
    /// <summary>
    /// Model local positions picked in showSidebarByIndex with idx - 1; scals below is read with
    /// the same index.
    /// </summary>
    Vector3[] poss = new Vector3[] { new Vector3(0, 0,0), new Vector3(0, 0, 0), new Vector3(0, 0, 0), new Vector3(0, 0, 0), new Vector3(0, 0,  0), new Vector3(0, -2.5f, 0), new Vector3(0, -2.5f, 0), new Vector3(0, -2.5f, 0), new Vector3(1.3f, -2.5f, 0), new Vector3(0, 0, 0) };
    Vector3[] scals = new Vector3[] { new Vector3(1, 1, 1), new Vector3(1, 1, 1), new Vector3(1, 1, 1), new Vector3(1, 1, 1), new Vector3(1, 1, 1), new Vector3(1.5f, 1.5f, 1.5f), new Vector3(1.5f, 1.5f, 1.5f), new Vector3(1.5f, 1.5f, 1.5f), new Vector3(1.5f, 1.5f, 1.5f), new Vector3(1, 1, 1) };
    // Use this for initialization
    void Start()
    {
        // Each callback forwards the tapped icon's RectTransform, and onChangeImages reads the
        // category from that icon's parent name as a number from 1 to 5.
        m_sidebarIcons[0] = GamePageManager.gamePageInstance.CreateIcons(m_iconsContent, "1", true, 1,
            10, "Icons/dress/", "Dress_", (rt) => { DressPageManager.Instance.gameViewController.onChangeImages(rt); }, true);
        // Panels stay hidden until showSidebar reparents and activates one.
        m_sidebarIcons[0].gameObject.SetActive(false);
        m_sidebarIcons[1] = GamePageManager.gamePageInstance.CreateIcons(m_iconsContent, "2", true, 1,
            10, "Icons/shoe/", "Shoe_", (rt) => { DressPageManager.Instance.gameViewController.onChangeImages(rt); }, true,30);
        m_sidebarIcons[1].gameObject.SetActive(false);
        m_sidebarIcons[2] = GamePageManager.gamePageInstance.CreateIcons(m_iconsContent, "3", true, 1,
            10, "Icons/sock/", "Sock_", (rt) => { DressPageManager.Instance.gameViewController.onChangeImages(rt); }, true);
        m_sidebarIcons[2].gameObject.SetActive(false);
        m_sidebarIcons[3] = GamePageManager.gamePageInstance.CreateIcons(m_iconsContent, "4", true, 1,
            10, "Icons/earring/", "Earring_", (rt) => { DressPageManager.Instance.gameViewController.onChangeImages(rt); }, true,30);
        m_sidebarIcons[3].gameObject.SetActive(false);
        m_sidebarIcons[4] = GamePageManager.gamePageInstance.CreateIcons(m_iconsContent, "5", true, 1,
            10, "Icons/headwear/", "Headwear_", (rt) => { DressPageManager.Instance.gameViewController.onChangeImages(rt); }, true);
        m_sidebarIcons[4].gameObject.SetActive(false);
    }
    //创造自己
    public void initDiyIcon()
    {
        var rt = m_sidebarIcons[0];
        // The design list is read as rows of five entries, so row i uses entries i*5 to i*5+4.
        var count = GameDataManager.Instance.getDesignDataList().Count;

        int row = 0;
        for (int i = 0; i < 10; i++)
        {
            var r = rt.GetChild(i);
            // A row shows only when all five of its entries exist. With count 12, rows 0 and 1
            // show (5 and 10 are at most 12) and row 2 hides (15 > 12).
            if ((i + 1) * 5 <= count)
            {
                r.gameObject.SetActive(true);
                row++;
                for (int j = 0; j < 5; j++)
                {
                    Image img = r.GetChild(j).GetComponent<Image>();
                    var p = GameDataManager.Instance.getDesignDataList()[i * 5 + j].path;
                    bool show = GameDataManager.Instance.getDesignDataList()[i * 5 + j].isVisible;
                    // Hidden design slots are not loaded, but they still keep their row position.
                    img.gameObject.SetActive(show);
                    if (p != null)
                    {
                        StartCoroutine(AssetKit.LoadSpriteAsync(p, (spt) =>
                        {
                            img.sprite = spt;
                        }));
                    }
                }

            }
            else
            {
                r.gameObject.SetActive(false);
            }
            // The panel height is 300 per visible row, so with count 12 it ends at 600; it is
            // rewritten on every pass and keeps the last value.
            rt.sizeDelta = new Vector2(100, row * 300);
        }
    }
    public void ClearSidebarContent()
    {
        if (m_sidebarContent.childCount > 0)
        {
            // Only child 0 is moved back, which works because showSidebar keeps at most one panel
            // in the sidebar.
            var rt = m_sidebarContent.GetChild(0) as RectTransform;
            rt.SetParent(m_iconsContent);
            // Parked off-screen and hidden so the pooled panel takes no input.
            rt.anchoredPosition = new Vector2(2000, 2000);
            rt.gameObject.SetActive(false);
        }
    }
    public void showSidebar(RectTransform bar)
    {
        ClearSidebarContent();
        sidebar.gameObject.SetActive(true);
        bar.gameObject.SetActive(true);
        bar.SetParent(m_sidebarContent);
        bar.localScale = Vector3.one;
        // The panel starts half its height above rest and the tween below drops it to 0. A
        // 600-high panel starts at y = 300.
        bar.anchoredPosition = new Vector2(0, bar.sizeDelta.y * 0.5f);
        // The content is sized to the panel so scrolling covers exactly its rows.
        m_sidebarContent.sizeDelta = new Vector2(m_sidebarContent.sizeDelta.x, bar.sizeDelta.y);
        m_sidebarContent.DOAnchorPosY(0, 0.75f);
        // Stopping the running tweens stops a hide tween still in progress from fighting the new
        // slide.
        sidebar.DOKill();
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
        bar.DOKill();
        bar.DOAnchorPosY(0, 0.75f).SetEase(Ease.InOutSine);
        // -77 is the shown x position; hideSidebar moves the sidebar to 65.
        sidebar.DOAnchorPosX(-77, .5f);
    }
    public void hideSidebar()
    {
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
        sidebar.DOKill();
        sidebar.DOAnchorPosX(65, 0.4f).SetEase(Ease.OutBack);

    }
    public void showSidebarByIndex(int idx)
    {
        // idx is 1-based (1 to 5); only bench slot idx - 1 keeps its highlight image enabled.
        for (int i = 0; i < 5; i++)
        {
            Image art = m_benchContent.GetChild(i).GetChild(0).GetChild(0).GetComponent<Image>();
            if (i == idx - 1)
            {
                art.enabled = true;
            }
            else
            {
                art.enabled = false;
            }
        }


        // Categories 2 to 5 play a voice line; category 1 plays none.
        if (idx == 2)
        {
            AudioManager.Instance.PlaySoundEffect("Dress/vo/1");
        }
        else if (idx == 3)
        {
            AudioManager.Instance.PlaySoundEffect("Dress/vo/2");
        }
        else if (idx == 4)
        {
            AudioManager.Instance.PlaySoundEffect("Dress/vo/3");
        }
        else if (idx == 5)
        {
            AudioManager.Instance.PlaySoundEffect("Dress/vo/4");
        }

        modelContainer.DOKill();
        modelContainer.DOLocalMove(poss[idx - 1], 0.5f);
        modelContainer.DOScale(scals[idx - 1], 0.5f);
        showSidebar(m_sidebarIcons[idx - 1]);
    }
    public void StartGame()
    {
        RectTransform rt = m_benchContent.parent as RectTransform;
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1f, 0.5f);
        // After a 0.5 s delay the bench parent slides to y = 0, and only when that finishes does
        // the first category open.
        rt.DOAnchorPosY(0, 0.4f).SetDelay(0.5f).OnComplete(() => { showSidebarByIndex(1); });
    }
    public void unLockAllItems()
    {
        for(int i =0; i < m_sidebarIcons.Length; i++)
        {
            // Slot 5 is never filled by Start, so it is skipped here.
            if (m_sidebarIcons[i] == null)
                continue;
            foreach (var item in m_sidebarIcons[i].GetComponentsInChildren<ToolIconButton>())
            {
                item.Unlock(true);
            }
        }
    }
}
