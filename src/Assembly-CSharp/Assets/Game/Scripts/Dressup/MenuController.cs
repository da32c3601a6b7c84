/*
 * Drives the dress-up menu buttons and a screenshot flow. Start slides the three buttons into
 * place. Next advances the bench PageView, and pageChange swaps Next for Yes once there is no page
 * left. A camera click blocks input, flashes the Light image, hides the UI that should stay out of
 * the shot, and reads the rendered screen into a texture. It then hands the texture to
 * onCameraClickAction subscribers or opens a ScreenShootPopup, and restores the objects it hid and
 * showed.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System;
using UnityEngine.UI;

public class MenuController : MonoBehaviour {

	public RectTransform BackHomeBrn;
	public RectTransform NextBtn;
	public RectTransform YesBtn;
	public RectTransform SideBar;
	public RectTransform Container;
	public GameObject[] hideForShoot;
	public GameObject[] showForShoot;
	public RectTransform CameraBtn;
	public PageView bench;

	public Image Light;

	/// <summary>
	/// If anything is subscribed, the captured texture goes only to the subscribers and no popup
	/// opens.
	/// </summary>
	public event Action<Texture2D> onCameraClickAction;

	public string sceneName = "shoot";

	void Start () {
		AudioManager.Instance.PlaySoundEffect ("UI/RopeSwing", 1.0f, 0);
		BackHomeBrn.DOAnchorPosY (-75, 0.4f);
		NextBtn.DOAnchorPosY (-75, 0.4f);
		YesBtn.DOAnchorPosY (-75, 0.4f);
	}

	public void onClickBackHome(){
        BasePopUp.Show<ReturnMapPopup>("ReturnMapPopup", null);
	}

	public void onNextClick(){
		if (bench != null) {
			bench.NextPage ();
		}
	}

	public void onYesClick(){
		GamePageManager.gamePageInstance.showLevelComplete ();
		Loading.Create ("MapPage", 0.5f);
	}

	public void showDone(){
		YesBtn.gameObject.SetActive (true);
	}

	public void showNextBtn(){
		NextBtn.gameObject.SetActive (true);
	}

	public void pageChange(PageView pv){
		if (!pv.HasNextPage ()) {
			NextBtn.gameObject.SetActive (false);
			YesBtn.gameObject.SetActive (true);
		}
	}

	public void onCameraClick(){
		BlockLayer.Show ("BlockLayer2");
		// The visible objects are swapped only after the flash has faded out again, so the capture
		// shows the shoot layout without the flash.
		Light.DOFade (1.0f, 0.1f).OnComplete(()=>{
			Light.DOFade (0.0f, 0.5f).OnComplete(()=>{
				Container.gameObject.SetActive(false);

				if (hideForShoot != null) {
					foreach (var go in hideForShoot) {
						go.SetActive (false);
					}
				}
				if (showForShoot != null) {
					foreach (var go in showForShoot) {
						go.SetActive (true);
					}
				}

				StartCoroutine (getTexture2D ());
			});
		});
	}

	IEnumerator getTexture2D(){
		var width = Screen.width;
		var height = Screen.height;
		Texture2D tex = new Texture2D(width,height, TextureFormat.RGB24,false);
		// Waiting for the end of the frame lets the frame with the new visibility finish
		// rendering. ReadPixels then copies the whole screen, starting from the bottom-left
		// corner.
		yield return new WaitForEndOfFrame();
		tex.ReadPixels( new Rect(0,0,width,height) , 0 , 0 );
		tex.Apply();
		if(onCameraClickAction != null){
			onCameraClickAction (tex);
		}else{
            var popup = BasePopUp.Show<ScreenShootPopup> ("ScreenShootPopup", null);
			popup.setScreenImage (tex , sceneName);
		}
		
		if(hideForShoot != null){
			foreach(var go in hideForShoot){
				go.SetActive(true);
			}	
		}
		if(showForShoot != null){
			foreach(var go in showForShoot){
				go.SetActive(false);
			}	
		}
		
		Container.gameObject.SetActive (true);
		BlockLayer.Remove (0);
	}


}
