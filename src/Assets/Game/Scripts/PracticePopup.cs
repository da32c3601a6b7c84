/*
 * Practice result popup: each show method reveals one panel and plays its sound, and each button
 * handler adds the next race-page step to onCloseEvent before closing. When showCount has run
 * before OnStart, OnStart plays a three-step countdown and then replaces the popup with RankPopup.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class PracticePopup : BasePopUp
{
    public GameObject tips;
    public GameObject success;
    public GameObject faild;
    public GameObject race;
    public GameObject count;

    /// <summary>
    /// Must be set by showCount before OnStart runs, or no countdown is built.
    /// </summary>
    bool isCount;

    protected override void OnStart()
    {
        base.OnStart();

        if(isCount)
        {
            // Shared by the three callbacks, so they show child 0, 1 and 2 of count in turn, one
            // second apart.
            int cnt = 0;
            var seq = DOTween.Sequence();
            for(int i = 0; i < 3; i++)
            {
                seq.AppendCallback(()=>{
                    for(int j = 0; j < 3; j++)
                    {
                        count.transform.GetChild(j).gameObject.SetActive(cnt == j);
                    }
                    cnt++;
                }).AppendInterval(1f);
            }
            // Runs 3 s after start and passes the race's current rank to the new RankPopup.
            seq.AppendCallback(()=>{
                var p= BasePopUp.Show<RankPopup>("RankPopup", null);
                p.currentRank = RacePageManager.Instance.m_rankIndex;
                Close();
            });
        }
    }

    public void showCount()
    {
        AudioManager.Instance.PlaySoundEffect("Race/1", 1f, 1f);
        count.SetActive(true);
        isCount = true;
    }

    public void showTips()
    {
        AudioManager.Instance.PlaySoundEffect("Practice/5", 1f, 1f);
        tips.SetActive(true);
    }

    public void showSuc()
    {
        AudioManager.Instance.PlaySoundEffect("Practice/practice_success", 1f, 0f);
        AudioManager.Instance.PlaySoundEffect("Practice/6", 1f, 1f);
        success.SetActive(true);
        RacePageManager.Instance.popupParticle.Play();
        // Records the outcome on GameDataManager; showFailed sets it back to false.
        GameDataManager.Instance.isPracticeSuccess = true;
    }

    public void showRace()
    {
        race.SetActive(true);
    }

    public void showFailed()
    {
        AudioManager.Instance.PlaySoundEffect("Practice/practice_failure", 1f, 0f);
        AudioManager.Instance.PlaySoundEffect("Practice/7", 1f, 1f);
        faild.SetActive(true);
        GameDataManager.Instance.isPracticeSuccess = false;
    }

    protected override void OnShow()
    {
        base.OnShow();
    }

    public void onClickTips() {
        // The listener is added before Close, so StartGame runs when the popup closes.
        onCloseEvent.AddListener(()=> {
            RacePageManager.Instance.StartGame();
        });
        Close();
    }

    public void onClickRetry() {
        onCloseEvent.AddListener(()=> {
            RacePageManager.Instance.StartGame();

        });
        Close();
    }

    public void onClickThanks() {
        // Raises the unlocked map level to at least 2, storing it both in sharedData and in
        // UnlockManager.
        if (UnlockManager.instance.GetUnlockMapLevel() < 2) {
            BasePageManager.sharedData["UnlockedMap"] = 2;
            UnlockManager.instance.SetMapLevel(2);
        }
        UnlockManager.instance.SaveLvCompleteCount();
        onCloseEvent.AddListener(()=> {
            RacePageManager.Instance.onExitDress();
            Loading.Create("MapPage", 0f);
        });
        Close();
    }

    public void onClickRace() {
        onCloseEvent.AddListener(()=> {
            RacePageManager.Instance.StartGame();
        });
        Close();
        AudioManager.Instance.PlaySoundEffect("Race/0", 1f, 1f);
    }
}
