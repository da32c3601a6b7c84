/*
 * Page manager for the spa module: Awake publishes the static Instance that SpaGameViewController
 * uses to reach the menu, and once loading is removed it enters the module and plays the opening
 * voice line.
 */
using ObjectPool;
using UnityEngine;
using UnityEngine.UI;
using DoCore.Extension;
using DG.Tweening;
using DoCore;

public class SpapageManager : GamePageManager
{

    public static SpapageManager Instance;

    public SpaGameViewController gameViewController;
    public SpaUIController uiController;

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
		ModuleManager.Instance.EnterModule("libiistyle_core_spa");
        StartGame();
    }

    public void StartGame()
    {
        AudioManager.Instance.PlaySoundEffect("spa/vo/0");
    }

    /// <summary>
    /// 因补偿问题，解锁作品、章节等级由 库模块 自行控制
    /// </summary>
    protected override void OnUnlockContents()
    {
    }

    /// <summary>
    /// 因补偿问题，解锁作品、章节等级由 库模块 自行控制
    /// </summary>
    protected override void OnUnlockLevels()
    {
    }





    public override void onIapCallback()
    {
        
    }



    public override void showLevelComplete()
    {
        //完成等级1的游戏
        if (UnlockManager.instance.GetUnlockMapLevel() < 3)
        {
            // Raises the unlocked map level to 3 in both the shared data and UnlockManager; a
            // level of 3 or above is left unchanged.
            BasePageManager.sharedData["UnlockedMap"] = 3;
            UnlockManager.instance.SetMapLevel(3);
        }
    }








}
