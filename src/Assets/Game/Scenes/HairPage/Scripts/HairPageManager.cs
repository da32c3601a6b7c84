/*
 * Scene manager for the hair page: it exposes itself through a static Instance used by the view,
 * enters the hair-salon module, plays the opening voice, and on completion raises the unlocked map
 * level to at least 4.
 */
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;
using Coffee.UIExtensions;

public class HairPageManager : GamePageManager
{
	public static HairPageManager Instance;

	public HairGameViewManager gameViewController;
	public HairUIController uiController;

	public Transform modelContainer;

	protected override void Awake()
	{
		base.Awake();
		// Set after base.Awake, so the view can reach it through Instance from then on.
		Instance = this;
	}

	protected override void Init()
	{
	}

	protected override void OnUnlockContents()
	{
		uiController.unlockAllItem();
	}

	protected override void OnLoadingRemoved()
	{
		ModuleManager.Instance.EnterModule("libiistyle_core_hairsalon");
		if (GameDataManager.Instance.isIPad)
		{
			// On iPad the model is raised by 0.4 units.
			modelContainer.localPosition = new Vector3(0, 0.4f, 0);
		}
		StartGame();
	}

	public void StartGame()
	{
		AudioManager.Instance.PlaySoundEffect("Hair/vo/0");
		GameDataManager.Instance.isInHair = true;
	}

	public override void showLevelComplete()
	{
		// Only raises the map level; a level already at 4 or higher is kept.
		if (UnlockManager.instance.GetUnlockMapLevel() < 4)
		{
			BasePageManager.sharedData["UnlockedMap"] = 4;
			UnlockManager.instance.SetMapLevel(4);
		}
		UnlockManager.instance.SaveLvCompleteCount();
		print("level complete");
	}

	public override void returnMap()
	{
	}
}
