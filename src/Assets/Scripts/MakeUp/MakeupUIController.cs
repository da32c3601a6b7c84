/*
 * Drives the makeup sidebar. Start builds the icon panels and parks each one hidden under
 * m_iconsContent. Each show method moves one panel into the sliding sidebar, whose previous panel
 * goes back to storage, then animates it in. Clicking an icon passes it to MakeupPageManager's
 * view controller and bounces the matching tool on screen. Tool bounces share one DOTween
 * sequence, and each tool's first recorded position is kept so that interrupted bounces cannot
 * shift it.
 */
using UnityEngine;
using UnityEngine.UI;
using com.ootii.Messages;
using DG.Tweening;

public class MakeupUIController : MonoBehaviour
{
    public RectTransform sidebar;

    public RectTransform m_sidebarContent;
    public RectTransform m_iconsContent;

    /// <summary>
    /// Panels built in Start; at most one sits under m_sidebarContent at a time, the rest stay
    /// inactive under m_iconsContent.
    /// </summary>
    RectTransform m_eyeIcons;
    RectTransform m_eyebrowIcons;
    RectTransform m_eyelinerIcons;
    RectTransform m_eyelashIcons;
    RectTransform m_blusherIcons;
    RectTransform m_eyeshadowIcons;
    RectTransform m_lipstickerIcons;
    RectTransform m_mutLipstickerIcons;

    public Image eyebrowBox;
    public Image blusherBox;
    public Image eyeshadowBox;

    public Sprite eyeborwUsedSprite;
    public Sprite eyebrowNormalSprite;
    public Sprite blusherUsedSprite;
    public Sprite blusherNormalSprite;
    public Sprite eyeshadowUsedBox;
    public Sprite eyeshadowNormalBox;

    public RectTransform eyeBrowTool;
    public RectTransform eyeLashTool;
    public RectTransform eyeLinerTool;
    public RectTransform blusherTool;
   
    public RectTransform eyeshadowTool;
    public RectTransform lipstickTool;
    public RectTransform mutLipstickTool;

    /// <summary>
    /// Home position of each tool, recorded on its first bounce; Vector2.zero means none has been
    /// recorded yet.
    /// </summary>
    Vector2 eyebrowPos = Vector2.zero;
    Vector2 eyelinerPos = Vector2.zero;
    Vector2 eyelashPos = Vector2.zero;
    Vector2 blusherPos = Vector2.zero;
    Vector2 lipPos = Vector2.zero;
    Vector2 mutLipPos = Vector2.zero;
    Vector2 eyeshadowPos = Vector2.zero;
    /// <summary>
    /// Panel last passed to showSidebar; hideSidebar leaves it set, so reopening the same panel
    /// skips the re-parent and drop-in animation.
    /// </summary>
    RectTransform m_currentBar;

    void Start()
    {
        // Each callback gets the clicked icon's RectTransform and forwards it to the view
        // controller; only the eye panel has no tool bounce.
        m_eyeIcons = GamePageManager.gamePageInstance.CreateIcons(m_iconsContent, "eyeIcons", true, 1, 20, "Icons/eyes/", "Eye_",
          (rt) =>
          {
              MakeupPageManager.Instance.gameViewController.changeEyesItem(rt);
          }, true);

        m_eyeIcons.gameObject.SetActive(false);

        m_eyebrowIcons = GamePageManager.gamePageInstance.CreateIcons(m_iconsContent, "eyebrowIcons", true, 1, 18, "Icons/eyebrow/", "Eyebrow_",
           (rt) =>
           {
               MakeupPageManager.Instance.gameViewController.onChangeEyebrow(rt);
               jumpEyeborw();
           });
        m_eyebrowIcons.gameObject.SetActive(false);

        m_eyelinerIcons = GamePageManager.gamePageInstance.CreateIcons(m_iconsContent, "eyeLinerIcons", true, 1, 18, "Icons/eyeliners/", "Eyeliner_",
            (rt) =>
            {
                MakeupPageManager.Instance.gameViewController.onChangeEyeliner(rt);
                jumpEyeLiner();
            });
        m_eyelinerIcons.gameObject.SetActive(false);

        m_eyeshadowIcons = GamePageManager.gamePageInstance.CreateIcons(m_iconsContent, "eyeshadowIcons", true, 1, 18, "Icons/eyeshadow/", "Eyeshadow_",
            (rt) =>
            {
                MakeupPageManager.Instance.gameViewController.onChangeEyeshadow(rt);
                jumpEyeshoadow();
            });
        m_eyeshadowIcons.gameObject.SetActive(false);

        m_eyelashIcons = GamePageManager.gamePageInstance.CreateIcons(m_iconsContent, "eyelashIcons", true, 1, 18, "Icons/eyelash/", "Eyelash_",
             (rt) =>
             {
                 MakeupPageManager.Instance.gameViewController.onChangeEyelash(rt);
                 jumpEyelash();
            });
        m_eyelashIcons.gameObject.SetActive(false);

        m_blusherIcons = GamePageManager.gamePageInstance.CreateIcons(m_iconsContent, "eyeblusherIcons", true, 1, 18, "Icons/blusher/", "Blusher_",
          (rt) =>
          {
              MakeupPageManager.Instance.gameViewController.onChangeBlusher(rt);
              jumpBlusher();
        });
        m_blusherIcons.gameObject.SetActive(false);

        m_lipstickerIcons = GamePageManager.gamePageInstance.CreateIcons(m_iconsContent, "lipstickIcons", true, 1, 18, "Icons/lipsticks/1/", "Lipstick1_",
          (rt) =>
          {
              MakeupPageManager.Instance.gameViewController.onChangeLipstick(rt);
              jumpLipsticker();
          });
        m_lipstickerIcons.gameObject.SetActive(false);

        m_mutLipstickerIcons = GamePageManager.gamePageInstance.CreateIcons(m_iconsContent, "mutLipstickIcons", true, 1, 18, "Icons/lipsticks/2/", "Lipstick2_",
         (rt) =>
         {
             MakeupPageManager.Instance.gameViewController.onChangeMutiLipstick(rt);
             jumpMutLipsticker();
         });
        m_mutLipstickerIcons.gameObject.SetActive(false);

        // On iPad the sidebar is drawn at 80% scale, and showSidebar slides it to a different
        // target there.
        if (GameDataManager.Instance.isIPad)
        {
            sidebar.localScale = Vector3.one * 0.8f;
        }
    }
    /**
       * 清理sidebar
       */
    public void ClearSidebarContent()
    {
        // Only child 0 is moved, because showSidebar always clears before parenting a new panel,
        // so the sidebar holds at most one.
        if (m_sidebarContent.childCount > 0)
        {
            RectTransform content = m_sidebarContent.GetChild(0) as RectTransform;
            content.SetParent(m_iconsContent);
            content.anchoredPosition = new Vector2(2000, 2000);
            content.gameObject.SetActive(false);
        }
    }

    public void showSidebar(RectTransform bar)
    {
        if (bar != m_currentBar)
        {
            ClearSidebarContent();
            bar.gameObject.SetActive(true);
            bar.SetParent(m_sidebarContent);
            bar.localScale = Vector3.one;
            // Starts the panel half its own height higher (height 600 gives local y 300), and the
            // tween below drops it to anchored y 0.
            bar.localPosition = new Vector3(0, bar.sizeDelta.y * 0.5f, 0);

            // Killing the panel's earlier tweens stops a drop-in from an earlier open fighting the
            // new one.
            bar.DOKill();
            AudioManager.Instance.PlaySoundEffect("Effect/bar_switch", 1f, 0.4f);
            bar.DOAnchorPosY(0, 0.75f).SetDelay(0.4f).SetEase(Ease.InOutSine);
        }
        m_currentBar = bar;
        sidebar.gameObject.SetActive(true);
        // Matches the content area's height to the shown panel so the sidebar's layout fits it.
        m_sidebarContent.sizeDelta = new Vector2(m_sidebarContent.sizeDelta.x, bar.sizeDelta.y);
        m_sidebarContent.anchoredPosition = Vector2.zero;

        // The sidebar's tweens, including a hide still running, are killed before the slide-in so
        // the two don't compete.
        sidebar.DOKill();
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
        if (GameDataManager.Instance.isIPad)
        {
            // The sidebar slides in one second after the call, after the panel swap has started;
            // iPad moves both axes to (-66, 46), other devices only x to -72.
            sidebar.DOAnchorPos(new Vector2(-66, 46), 0.4f).SetDelay(1f).SetEase(Ease.OutBack).OnComplete(() =>
            {

            });
        }
        else
        {
            sidebar.DOAnchorPosX(-72, 0.4f).SetDelay(1f).SetEase(Ease.OutBack).OnComplete(() =>
            {

            });
        }
    }

    /// <summary>
    /// Resets all three highlight boxes to their normal sprites, since any of them may be lit, then
    /// slides the sidebar out to x 110.
    /// </summary>
    public void hideSidebar()
    {
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
        sidebar.DOKill();
        eyebrowBox.sprite = eyebrowNormalSprite;
        eyebrowBox.SetNativeSize();
        blusherBox.sprite = blusherNormalSprite;
        blusherBox.SetNativeSize();
        eyeshadowBox.sprite = eyeshadowNormalBox;
        eyeshadowBox.SetNativeSize();

        sidebar.DOAnchorPosX(110, 0.4f).SetEase(Ease.OutBack).OnComplete(() =>
        {
        }); ;
    }

    /// <summary>
    /// Bounces the tool in place: the target is its current position, with height 80, 2 jumps and 1
    /// second. The tween is not stored in jumpSeq, so the private overload cannot kill it.
    /// </summary>
    public void jumpTool(RectTransform tool, float delay = 0)
    {
        float x = tool.anchoredPosition.x;
        float y = tool.anchoredPosition.y;

        tool.DOJumpAnchorPos(new Vector2(x, y), 80, 2, 1f).SetDelay(delay);
    }

    public void showEyeSidebar()
    {
        showSidebar(m_eyeIcons);
    }

    public void showEyebrowSidebar()
    {
        // The eyebrow box shows its used sprite while this panel is open; hideSidebar restores it.
        eyebrowBox.sprite = eyeborwUsedSprite;
        eyebrowBox.SetNativeSize();
        showSidebar(m_eyebrowIcons);
        AudioManager.Instance.PlaySoundEffect("Makeup/vo/1");
    }

    Sequence jumpSeq;

    /// <summary>
    /// Single-argument calls bind here, not to the public overload with the optional delay. Killing
    /// the previous sequence stops an earlier tool's bounce.
    /// </summary>
    void jumpTool(RectTransform tool)
    {
        float x = tool.anchoredPosition.x;
        float y = tool.anchoredPosition.y;
        if (jumpSeq != null)
        {
            jumpSeq.Kill();
        }
        jumpSeq = tool.DOJumpAnchorPos(new Vector2(x, y), 80, 2, 1f);
    }

    public void jumpEyeborw()
    {
        // The position is recorded once, and each bounce snaps the tool back to it first. A bounce
        // killed mid-air would otherwise become the new base.
        if (eyebrowPos == Vector2.zero)
        {
            eyebrowPos = eyeBrowTool.anchoredPosition;
        }
        eyeBrowTool.anchoredPosition = eyebrowPos;
        jumpTool(eyeBrowTool);
    }

    public void showEyelinerSidebar()
    {
        AudioManager.Instance.PlaySoundEffect("Makeup/vo/2");
        showSidebar(m_eyelinerIcons);
    }

    public void jumpEyeLiner()
    {
        if (eyelinerPos == Vector2.zero)
        {
            eyelinerPos = eyeLinerTool.anchoredPosition;
        }
        eyeLinerTool.anchoredPosition = eyelinerPos;
        jumpTool(eyeLinerTool);
    }


    public void onShowDiyEyeshadow(RectTransform rt)
    {
        // Opens the popup for the given icon and sets its isEyeshadowPopup flag to false.
        EyeshadowDiyPopup popup = BasePopUp.Show<EyeshadowDiyPopup>("EyeshadowDiyPopup", rt);
        popup.isEyeshadowPopup = false;
    }

    public void showEyelashSidebasr()
    {
        showSidebar(m_eyelashIcons);
    }

    public void jumpEyelash()
    {
        if (eyelashPos == Vector2.zero)
        {
            eyelashPos = eyeLashTool.anchoredPosition;
        }
        eyeLashTool.anchoredPosition = eyelashPos;
        jumpTool(eyeLashTool);
    }

    public void showBlusherSidebar()
    {
        showSidebar(m_blusherIcons);
        blusherBox.sprite = blusherUsedSprite;
        blusherBox.SetNativeSize();
        AudioManager.Instance.PlaySoundEffect("Makeup/vo/4");
    }

    public void jumpBlusher()
    {
        if (blusherPos == Vector2.zero)
        {
            blusherPos = blusherTool.anchoredPosition;
        }
        blusherTool.anchoredPosition = blusherPos;
        jumpTool(blusherTool);
    }

    public void showLipstickerSidebar()
    {
        showSidebar(m_lipstickerIcons);
        AudioManager.Instance.PlaySoundEffect("Makeup/vo/5");
    }

    public void jumpLipsticker()
    {
        if (lipPos == Vector2.zero)
        {
            lipPos = lipstickTool.anchoredPosition;
        }
        lipstickTool.anchoredPosition = lipPos;
        jumpTool(lipstickTool);
    }

    public void showMutiLipstickerSidebar()
    {
        showSidebar(m_mutLipstickerIcons);
    }

    public void jumpMutLipsticker()
    {
        if (mutLipPos == Vector2.zero)
        {
            mutLipPos = mutLipstickTool.anchoredPosition;
        }
        mutLipstickTool.anchoredPosition = mutLipPos;
        jumpTool(mutLipstickTool);
    }

    public void showEyeshadowSidebar()
    {
        AudioManager.Instance.PlaySoundEffect("Makeup/vo/3");
        eyeshadowBox.sprite = eyeshadowUsedBox;
        eyeshadowBox.SetNativeSize();
        showSidebar(m_eyeshadowIcons);
    }

    public void jumpEyeshoadow()
    {
        if (eyeshadowPos == Vector2.zero)
        {
            eyeshadowPos = eyeshadowTool.anchoredPosition;
        }
        eyeshadowTool.anchoredPosition = eyeshadowPos;
        jumpTool(eyeshadowTool);
    }

    /// <summary>
    /// Unlocks the buttons of seven panels; the eyeshadow panel is not in this list.
    /// </summary>
    public void unlockAllItems()
    {
        unlockItems(m_eyeIcons);
        unlockItems(m_eyelinerIcons);
        unlockItems(m_eyelashIcons);
        unlockItems(m_blusherIcons);
        unlockItems(m_eyebrowIcons);
        unlockItems(m_lipstickerIcons);
        unlockItems(m_mutLipstickerIcons);
    }

    private void unlockItems(RectTransform rt)
    {
        // Calls Unlock(true) on each ToolIconButton that GetComponentsInChildren returns under the
        // panel.
        ToolIconButton[] buttons = rt.GetComponentsInChildren<ToolIconButton>();
        foreach (ToolIconButton button in buttons)
        {
            button.Unlock(true);
        }
    }
}
