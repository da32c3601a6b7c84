using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Shows one icon panel at a time in the sidebar. Panels not on show are parked, hidden, under
/// m_iconsContent.
/// </summary>
public class HairUIController : MonoBehaviour {

	//  UI Group
	public RectTransform sidebar ;
	public RectTransform m_sidebarContent;
	public RectTransform m_iconsContent;
	
	//  Icons
	private RectTransform hairStyleIcons;
	private RectTransform hairColirIcons;
	public RectTransform headwearIcons;
	
	void Start()
	{
		//  create the hair icons panel
		hairStyleIcons = GamePageManager.gamePageInstance.CreateIcons(m_iconsContent,"hairIcons",true,1,6,"Icons/hairStyle/" , "HairStyle_" , (RectTransform rt) => {
			HairPageManager.Instance.gameViewController.onHairStyleItemClick(rt);
		}, false , 0);
		// Both panels start hidden; only showSidebar turns one on, after moving it into the
		// sidebar content.
		hairStyleIcons.gameObject.SetActive(false);

		//  create the color icons panel
        hairColirIcons = GamePageManager.gamePageInstance.CreateIcons(m_iconsContent, "colorIcons", true, 1, 6, "Icons/hairColor/", "HairColor_", (RectTransform rt) =>
        {
            HairPageManager.Instance.gameViewController.onClickHairColorItem(rt);
		} , false, 0);
		hairColirIcons.gameObject.SetActive(false);
		
		//  ipad special UI position
		if(GameDataManager.Instance.isIPad){
			
			// The iPad uses a 0.8 scale here and its own slide-in target in showSidebar.
			sidebar.localScale = Vector3.one*0.8f;
		}
	}
	
	//  when show a new sidebar, clear the old one
	public void ClearSidebarContent()
	{
		// Only the first child is moved out; showSidebar leaves exactly one bar in the content at
		// a time.
		if(m_sidebarContent.childCount > 0){
			RectTransform oldChild = m_sidebarContent.GetChild(0) as RectTransform;
			
			oldChild.SetParent(m_iconsContent);
			// The old bar is also moved far off-screen, not only deactivated.
			oldChild.anchoredPosition = new Vector2(2000,2000);
			//  hide the old page
			oldChild.gameObject.SetActive(false);
		}
	}
	
	//-------------------------------------------------------------------------
	//  basic panel
	//-------------------------------------------------------------------------
	
	//  show the sidebar by bar(UI icons)
	public void showSidebar(RectTransform bar)
	{
		//  show block screen to prevent to click some buttons repeat
		BlockLayer.Show("BlockLayer2");
		
		//  hide the opened sidebar
		ClearSidebarContent();
		
		//  sound
		AudioManager.Instance.PlaySoundEffect("UI/RopeSwing" , 1 , 0.4f);
		
        sidebar.gameObject.SetActive(true);
        bar.gameObject.SetActive(true);
        //  reset the UI bar to the content
        bar.SetParent(m_sidebarContent);
        bar.localScale = Vector3.one;
        // The bar starts half its height above its rest position and tweens down to y = 0 later.
        // For example, a height of 600 starts at y = 300.
        bar.anchoredPosition = new Vector2(0, bar.sizeDelta.y * 0.5f);
        //  resize the content
        m_sidebarContent.sizeDelta = new Vector2(m_sidebarContent.sizeDelta.x, bar.sizeDelta.y);
        m_sidebarContent.anchoredPosition = Vector2.zero;

		//  show the animation
		sidebar.DOKill();
		
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing", 1f, 1f);
		
		//  special iPad show position performance
		if(GameDataManager.Instance.isIPad){
			// The block layer stays up until this slide finishes: 1 s delay plus 0.4 s.
			sidebar.DOAnchorPos(new Vector2(-66 , 46) , 0.4f).SetDelay(1).SetEase(Ease.OutBack).OnComplete(delegate () {
                BlockLayer.Remove();
            });
		}
		else{
			sidebar.DOAnchorPosX(-72 , 0.4f).SetDelay(1).SetEase(Ease.OutBack).OnComplete(delegate () {
                BlockLayer.Remove();
            });
		}
		
		//  move up the cartoon
		bar.DOKill();
		// A 1.4 s delay starts the rise just as the sidebar slide ends (1 + 0.4).
		bar.DOAnchorPosY(0 , 0.75f).SetDelay(1.4f).SetEase(Ease.InOutSine);
	}
	
	//  show hair icon
	public void showHairStyle()
	{
		showSidebar(hairStyleIcons);
	}
	
	//  hide the sidebar
	public void hideSidebar()
	{
		BlockLayer.Show("BlockLayer2");
		
		//  sound
		AudioManager.Instance.PlaySoundEffect("UI/RopeSwing" , 1 , 0f);
		
		sidebar.DOKill();
        // Hiding has no delay and slides off to x = 121. The bar stays parented in the content.
        sidebar.DOAnchorPosX(121, 0.4f).SetEase(Ease.InBack).OnComplete(delegate () {
            BlockLayer.Remove();
        });
	}
	
	//  show color icon
	public void showHairColor()
	{
		showSidebar(hairColirIcons);
	}
	
	//  show headwear icon
	public void showHeadwearIcon()
	{
		showSidebar(headwearIcons);
	}
	
	//-------------------------------------------------------------------------
	//  color operation
	//-------------------------------------------------------------------------
	public void unlockAllItem(){
		// hairColirIcons and hairStyleIcons are only assigned in Start, so this must not run
		// earlier.
		ToolIconButton[] _colorBtns = hairColirIcons.GetComponentsInChildren<ToolIconButton>();
		foreach(ToolIconButton item in _colorBtns){
			item.Unlock(true);
		}
		_colorBtns = hairStyleIcons.GetComponentsInChildren<ToolIconButton>();
		foreach(ToolIconButton item in _colorBtns){
			item.Unlock(true);
		}
		_colorBtns = headwearIcons.GetComponentsInChildren<ToolIconButton>();
		foreach(ToolIconButton item in _colorBtns){
			item.Unlock(true);
		}
	}
}
