/*
 * Runs the makeup scene's page flow: Awake publishes this object as the static Instance, which the
 * UI controller's icon callbacks use to reach the view controller. Once loading ends, the makeup
 * module is entered and StartGame runs. StartGame destroys any leftover Makeup object and sets the
 * in-makeup flag. Purchase callbacks unlock icons through the UI controller. Level completion
 * saves unlock progress and then notifies the view controller.
 */
using com.ootii.Messages;
using UnityEngine;

public class MakeupPageManager : GamePageManager
{
    public static MakeupPageManager Instance;

    public MakeupViewManager gameViewController;
    public MakeupUIController uiController;

    protected override void Awake()
    {
        base.Awake();

        Instance = this;
    }

    protected override void Init()
    {

    }

    protected override void OnLoadingRemoved()
    {
        ModuleManager.Instance.EnterModule("libiistyle_core_makeup", false);
        StartGame();
    }

    public void StartGame()
    {
        if (GameDataManager.Instance.Makeup != null)
        {
            Destroy(GameDataManager.Instance.Makeup);
            GameDataManager.Instance.Makeup = null;
        }

        AudioManager.Instance.PlaySoundEffect("Makeup/vo/0");

        GameDataManager.Instance.isInMakeup = true;

    }

    protected override void OnUnlockContents()
    {

    }

    protected override void OnUnlockLevels()
    {

    }

    public override void onIapCallback()
    {
        uiController.unlockAllItems();
    }

    public override void showLevelComplete()
    {
        // Raises the saved map level to 5 when it is lower and never lowers it; a player already
        // at 7 stays at 7.
        if (UnlockManager.instance.GetUnlockMapLevel() < 5)
        {
            BasePageManager.sharedData["UnlockedMap"] = 5;
            UnlockManager.instance.SetMapLevel(5);
        }

        UnlockManager.instance.SaveLvCompleteCount();

        gameViewController.onGameSuccess();

        print("level complete");
    }

    public override void returnMap()
    {
    }
}
