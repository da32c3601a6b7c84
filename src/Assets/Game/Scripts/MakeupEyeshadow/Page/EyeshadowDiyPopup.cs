/*
 * Drives a makeup popup with two sides, left and right, switched by isLeft. showSidebar moves one
 * icon bar from m_iconsContent into the sidebar, shows only the matching pen on the current side
 * and bounces that pen into place. onChangeRendererTexture loads a texture named after the tapped
 * item and sets it on that side's pen. AddDiamod creates draggable sprite stickers under the
 * current side's container, and a sticker dropped away from any UI-layer collider shrinks and is
 * destroyed.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using WFrame;

public class EyeshadowDiyPopup : BasePopUp {
	
	//  base UI
	public RectTransform sidebar;
	public RectTransform m_sidebarContent;
	public RectTransform m_iconsContent;
	public RectTransform[] icons;	
	public MakeupTool[] _leftPens;
	public MakeupTool[] _rightPens;

    public GameObject leftContain;
    public GameObject rightContain;

    public Transform _leftStickerContainer;
    public Transform _rightStickContainer;
    public Transform _leftEyeshadow;
    public Transform _rightEyeshadow;
    /// <summary>
    /// Picks the side used by the pens, textures and sticker containers; onChangeStyle flips it,
    /// and it starts on the left.
    /// </summary>
    bool isLeft = true;
    protected override void OnStart()
    {
        base.OnStart();
    }
    protected override void OnShow()
    {
        base.OnShow();
        // Passing null opens icons[0] along with pen 0.
        showSidebar(null);
    }

    //  when show a new sidebar, clear the old one
    public void ClearSidebarContent()
	{
		// Only child 0 is moved back to m_iconsContent, parked off-screen and hidden, so the
		// sidebar shows a single bar after showSidebar adds the next one.
		if(m_sidebarContent.childCount > 0){
			RectTransform oldChild = m_sidebarContent.GetChild(0) as RectTransform;
			
			oldChild.SetParent(m_iconsContent);
			oldChild.anchoredPosition = new Vector2(2000,2000);
			//  hide the old page
			oldChild.gameObject.SetActive(false);
		}
	}

    protected override void OnUnlockContents()
    {

        ToolIconButton[] _colorBtns;

        for (int i =0; i < icons.Length;i++) {
			//  unlock all button
			_colorBtns = icons[i].GetComponentsInChildren<ToolIconButton>();
			
			foreach(ToolIconButton item in _colorBtns){
				item.Unlock(true);
			}
		}
    }
    /// <summary>
    ///  show the sidebar by bar( icons with 3 color curve)    
    /// </summary>
    /// <param name="btn"></param>
    public void showSidebar(RectTransform btn)
	{
        RectTransform bar = null;

        int index = 0;
        if (btn == null)
        {
            bar = icons[index];
        }
        else
        {
            // Button names are 1-based numbers: a button named "2" selects icons[1] and pen 1. A
            // name that is not a number makes int.Parse throw.
            index = int.Parse(btn.name) -1 ;
            bar = icons[index];
        }

        //  hide the opened sidebar
        ClearSidebarContent();
		//  sound
		AudioManager.Instance.PlaySoundEffect("UI/RopeSwing" , 1 , 0);

        sidebar.gameObject.SetActive(true);
        bar.gameObject.SetActive(true);

        //  reset the UI bar to the content
        bar.SetParent(m_sidebarContent);
        bar.localScale = Vector3.one;
        // The bar starts half its height up and is tweened down to y 0 below.
        bar.anchoredPosition = new Vector2(0, bar.sizeDelta.y * 0.5f);
        //  resize the content
        m_sidebarContent.sizeDelta = new Vector2(m_sidebarContent.sizeDelta.x, bar.sizeDelta.y);
        m_sidebarContent.anchoredPosition = Vector2.zero;

        //  show the animation
        bar.DOKill();
        bar.DOAnchorPosY(0, 0.75f).SetEase(Ease.InOutSine);
        if (isLeft)
        {
            for (int i = 0; i < _leftPens.Length; i++)
            {
                // Only the pen whose index matches the chosen bar stays active on the current
                // side.
                _leftPens[i].gameObject.SetActive(i == index);
            }
        }
        else
        {
            for (int i = 0; i < _rightPens.Length; i++)
            {
                _rightPens[i].gameObject.SetActive(i == index);
            }
        }
    
        // Bar index 3 gets no jump, so its pen stays where it is.
        if(index == 3)
        {
            return;
        }
        if (isLeft)
        {
            // The pen jumps to (245, -230) in 3 hops, each 80 high, over 2 s.
            _leftPens[index].GetComponent<RectTransform>().DOJumpAnchorPos(new Vector2(245, -230), 80, 3, 2f);
        }
        else
        {
            _rightPens[index].GetComponent<RectTransform>().DOJumpAnchorPos(new Vector2(245, -230), 80, 3, 2f);
        }    
	}

	public void onChangeRendererTexture(RectTransform item)
	{
		// The parent's name gives the zone, and the suffix after the last '_' plus one gives the
		// file. An item named "x_0" under parent "2" loads zone2/1.png onto pen index 1.
		int type = int.Parse(item.transform.parent.name);
		int index = int.Parse(item.name.Substring(item.name.LastIndexOf("_")+1))+1;
        StartCoroutine(AssetKit.LoadTextureAsync("Assets/Game/Scenes/MakeupPage/Sprites/eyeshadow/zone" + type + "/" + index + ".png",
            delegate (Texture2D t) {
            // isLeft is read when the load finishes, so switching sides before then puts the
            // texture on the other side's pen.
            if (isLeft)
            {
                _leftPens[type - 1].sourceTex = t;
            }
            else
            {
                _rightPens[type - 1].sourceTex = t;
            }          
        }));
    }
    public void onChangeStyle()
    {
        isLeft = !isLeft;
        leftContain.SetActive(isLeft);
        rightContain.SetActive(!isLeft);
    }
    public void onApply()
    {        
        onCloseEvent.AddListener(delegate ()
        {
        });
        Close();
    }

    public void AddDiamod(GameObject go)
    {
        Transform container = isLeft?_leftStickerContainer:_rightStickContainer;
        // Each side holds at most 20 stickers; past that, only the error sound plays.
        if(container.childCount < 20)
        {
            GamePageManager.gamePageInstance.SetSounds(new string[] { "UI/item_selection", "UI/item_selection_1", "UI/item_selection_2" });
            GamePageManager.gamePageInstance.PlayRandomSound(0, false);
            Image icon = go.transform.Find("icon").GetComponent<Image>();
            GameObject sticker = new GameObject(icon.sprite.name);
            sticker.transform.parent = container;
            // Random.Range(int, int) never returns 10, so dx and dy are tenths from -1.0 to -0.1,
            // placing the sticker 0.2 to 1.1 from the container origin on each axis.
            float dx = Random.Range(0, 10) / 10.0f - 1.0f;
            float dy = Random.Range(0, 10) / 10.0f - 1.0f;
            sticker.transform.localPosition = new Vector3(1.2f + dx, 1.2f + dy, 0);
            sticker.transform.localScale = Vector3.one * 0.5f;
            SpriteRenderer sd = sticker.AddComponent<SpriteRenderer>();
            sd.sprite = icon.sprite;
            sd.sortingLayerName = "ui";
            sd.sortingOrder = 7;
            BoxCollider2D col2 = sticker.AddComponent<BoxCollider2D>();
            col2.isTrigger = true;
            SpriteDrag drager = sticker.AddComponent<SpriteDrag>();
            drager.dragCheckUGUI = false;
            drager.dragOffsetZ = -1;
            drager.isDragOriginPoint = true;
            drager.dragOffset = new Vector2(-0.25f, 0.25f);
            drager.OnEndDragAction += delegate (SpriteDrag obj)
            {
                obj.transform.localScale = Vector3.one * 0.5f;
                // If no UI-layer collider lies under the drop point, the SpriteDrag component is
                // destroyed at once, so the sticker can't be grabbed again while it shrinks to
                // zero over 0.5 s. The GameObject is then destroyed.
                Collider2D[] cols = Physics2D.OverlapPointAll(obj.transform.position, 1 << LayerMask.NameToLayer("UI"));
                if (cols == null || cols.Length == 0)
                {
                    Transform stickerTransform = obj.transform;
                    Destroy(obj);
                    stickerTransform.DOScale(Vector3.zero, 0.5f).SetEase(Ease.InBack).OnComplete(delegate ()
                    {
                        Destroy(stickerTransform.gameObject);
                    });
                }
            };
            drager.OnDragAction += delegate (SpriteDrag obj)
            {
                Collider2D[] cols = Physics2D.OverlapPointAll(obj.transform.position, 1 << LayerMask.NameToLayer("UI"));
                if(cols == null || cols.Length == 0)
                {
                    // Away from any UI-layer collider, the scale wobbles by sin(frameCount)×0.1
                    // around 0.5; over one, it returns to 0.5.
                    float scale = Mathf.Sin(Time.frameCount) * 0.1f;
                    drager.transform.localScale = Vector3.one * 0.5f + new Vector3(scale, scale, 0);
                }
                else
                {
                    obj.transform.localScale = Vector3.one * 0.5f;
                }
            };
        }
        else
        {
            AudioManager.Instance.PlaySoundEffect("UI/Error", 1f, 0.2f);
        }

    }
}
