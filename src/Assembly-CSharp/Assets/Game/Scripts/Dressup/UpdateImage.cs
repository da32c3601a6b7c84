/*
 * Sets up one SpriteRenderer from the saved dress-up slot named by key. On a shoot page where the
 * dress was not changed, it instead shows or hides the renderer using GameDataManager's two key
 * lists.
 */
using UnityEngine;
using WFrame;


public class UpdateImage : MonoBehaviour {

	public GameDataManager.SaveKey key;
	public bool isShootPage;

	void Start () {
		var spr = GetComponent<SpriteRenderer> ();
		if (!isShootPage || GameDataManager.Instance.isChangeDress) {
			if (spr != null) {
				var stData = GameDataManager.Instance.getDatasByKey (key);
				spr.enabled = stData.isVisible;
				print(stData.path);
				if (stData.path != null) {
					StartCoroutine(AssetKit.LoadSpriteAsync(stData.path,(spt)=>{
						spr.sprite = spt;
					}));
				}
			}
		} else {
			// The dress list is applied last, so it wins. Top, skirt and glove end up enabled,
			// belt and little_flower hidden, and shoe, earring and headwear shown; other keys are
			// left as they are.
			if (spr != null) {
				for (int i = 0; i < GameDataManager.Instance.m_desiginKey.Length; i++) {
					if (key == GameDataManager.Instance.m_desiginKey [i]) {
						spr.enabled = false;
						break;
					}
				}

				for (int i = 0; i < GameDataManager.Instance.m_dresssKey.Length; i++) {
					if (key == GameDataManager.Instance.m_dresssKey [i]) {
						spr.enabled = true;
						break;
					}
				}
			}
		}
	}
}
