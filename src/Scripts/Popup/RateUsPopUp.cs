/*
 * Shows the rate-us prompt in one of two layouts and resets the level-complete counter whenever it
 * closes.
 */
using UnityEngine;

public class RateUsPopUp : BasePopUp
{
    public GameObject whyType;
    public GameObject notNowType;
    public bool isWhyType = true;

    protected override void OnStart()
    {
        base.OnStart();

        //如果点击的是下次再说，界面不一样
        if (!isWhyType)
        {
            // Switches to the second panel when a caller set isWhyType to false before OnStart, as
            // onClickWhyBtn does.
            whyType.SetActive(false);
            notNowType.SetActive(true);
        }
    }

    public void OnClickRateUs()
    {
        if (!enabled) return;

        UnlockManager.instance.SaveRateused();

        PluginManager.Instance.internalSDk.rateUs();

        Close();
    }

    public void onClickWhyBtn()
    {
        //点击why按钮时，另一个页面
        Show<RateUsPopUp>().isWhyType = false;
        Close();
    }



    /// <summary>
    /// Every way out (rating, why, or a plain close) passes through here, so the counter always
    /// resets.
    /// </summary>
    public override void Close()
    {
        base.Close();
        //如果连续点击了n次都是next，代表用户不喜欢这个游戏。记录这个东西
        UnlockManager.instance.ResetLvCompleteCount();
    }
}
