/*
 * Shows a captured screenshot and saves it to the device once a permission request is granted.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScreenShootPopup : BasePopUp {

	public RawImage bg;

	public string sceneName = "shoot";

	public void setScreenImage(Texture2D t, string sceneName){
		bg.texture = t;
		this.sceneName = sceneName;
		bg.SetNativeSize ();
		var rect = bg.GetComponent<RectTransform> ();
		// Scales the image so its width becomes 768 units; a capture 1536 pixels wide gets a scale
		// of 0.5.
		var scale = 768.0f / rect.sizeDelta.x;
		rect.localScale = Vector3.one * scale;
	}

	public void DownLoadImage(){
		Texture2D t = (bg.texture as Texture2D);
		var bytes = t.EncodeToPNG ();
		// The callback is set before the request, so it is in place when the answer comes back.
		// When permission is denied, only Android reports the failure.
		PluginManager.Instance.OnPermissionAction = (bool value,string code) => {
			if(value == true){
				Debug.Log(PluginManager.Instance.sharePlugin.SaveImage("WeddingMakeup", bytes, bytes.Length));
			}else{
				if(Application.platform == RuntimePlatform.Android ){
					GamePageManager.gamePageInstance.OnSaveImageFailed();
				}
			}
		};
		PluginManager.Instance.RequestPermission ();
	}
}
