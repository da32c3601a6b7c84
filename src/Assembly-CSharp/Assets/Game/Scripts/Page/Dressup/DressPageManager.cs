/*
 * Page manager for the dress-up scene. It starts the UI and view controllers, passes content
 * unlocks on to the UI, and on level completion raises the saved map level and keeps the makeup
 * object alive during the return to the map.
 */
using UnityEngine;
using DG.Tweening;

public class DressPageManager : GamePageManager
{
    public static DressPageManager Instance;
	public DressViewController gameViewController = null;
	public DressUIController uIController = null;


	protected override void Awake()
	{
        // Assigned first so that Instance is already set during anything base.Awake does.
        Instance = this;
		base.Awake ();
	}

	protected override void Init()
	{
		StartGame();
    }
	
	protected override void OnLoadingRemoved(){
		ModuleManager.Instance.EnterModule ("libiistyle_core_dressup", false);
	}

	protected override void OnUnlockContents()
	{
		uIController.unLockAllItems ();
	}

	protected override void OnUnlockLevels()
	{
        
	}

    public override void onIapCallback()
    {
    }

	public void StartGame(){
		uIController.StartGame ();
		gameViewController.StartGame ();
		AudioManager.Instance.PlaySoundEffect ("Dress/vo/0", 1.0f, 0.0f);
		GameDataManager.Instance.isInDressup = true;
	}

    public override void showLevelComplete()
    {
        // Raises the unlocked map level to at least 6; SetMapLevel also never lowers it. The
        // completed-level count goes up by one on every call.
        if (UnlockManager.instance.GetUnlockMapLevel() < 6)
        {
            BasePageManager.sharedData["UnlockedMap"] = 6;
            UnlockManager.instance.SetMapLevel(6);
        }
        UnlockManager.instance.SaveLvCompleteCount();
        returnMap();
        print("level complete");
    }

    public override void returnMap()
    {
		// Reparents the shared makeup object and marks it DontDestroyOnLoad so that it survives
		// the scene change to the map.
		if (GameDataManager.Instance.Makeup != null) {
			GameDataManager.Instance.Makeup.transform.parent = transform.parent;
			DontDestroyOnLoad (GameDataManager.Instance.Makeup);
		}
    }
}
