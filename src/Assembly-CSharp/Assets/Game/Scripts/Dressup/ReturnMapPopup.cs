/*
 * Confirmation popup whose yes button calls the current page manager's returnMap and then loads
 * the map page.
 */
using UnityEngine;
using UnityEngine.UI;

public class ReturnMapPopup : BasePopUp {

	protected override void OnStart(){
		base.OnStart ();
	}

	public void onClickYes(){
		GamePageManager.gamePageInstance.returnMap ();
		Loading.Create ("MapPage", 0.5f);
	}
}
