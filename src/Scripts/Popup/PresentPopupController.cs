/*
 * Plays the gift-box popup: after the opening animation the player picks one of three boxes, which
 * swaps to its opened sprite. A random reward sprite then loads, its item key is stored in
 * PlayerPrefs with the current time, and ShowRewardAnim plays. After the reward animation,
 * OnComplete runs and, when autoMap is set, MapPage loads.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using System.Collections.Generic;
using DG.Tweening;

public class PresentPopupController : BasePopUp
{
    [Space]

    public Image bg;
    public Image title1;
    public Image title2;
    public Image box1;
    public Image box2;
    public Image box3;
    public Image reward;

    public ParticleSystem paticle;

    [Serializable]
    public class Data
    {
        public string lv;
        public string id;
        public string img;
    }

    /// <summary>
    /// A reward group. Sprite files are path plus an index from fromIndex to toIndex inclusive, and
    /// the stored item key is id plus that index minus one.
    /// </summary>
    [Serializable]
    public class newData
    {
        public string path;
        public int fromIndex;
        public int toIndex;
        public string id;
    }

    [Header("数据")]
    public TextAsset csv;
    public Data[] datas;
    public newData[] newdatas;
    /// <summary>
    /// When true, ShowRewardAnim loads MapPage after OnComplete.
    /// </summary>
    public bool autoMap = true;

    public System.Action OnComplete;

    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnShow()
    {
        base.OnShow();
        GetComponent<Animator>().enabled = true;
    }

    public void playSound()
    {
        AudioManager.Instance.PlaySoundEffect("UI/toolbar_enter");
    }

    /// <summary>
    /// Boxes only become clickable here, and OnClickBox makes them unclickable again, so only one
    /// box is picked.
    /// </summary>
    public void OnAnimComplete()
    {
        box1.GetComponent<Button>().interactable = true;
        box2.GetComponent<Button>().interactable = true;
        box3.GetComponent<Button>().interactable = true;
    }
    public void OnClickBox(Image img)
    {
        AudioManager.Instance.PlaySoundEffect("UI/present");
        AudioManager.Instance.PlaySoundEffect("UI/button_common");
        box1.GetComponent<Button>().interactable = false;
        box2.GetComponent<Button>().interactable = false;
        box3.GetComponent<Button>().interactable = false;
        // The box id is the part of the image name after its last "x": a name of "box2" gives "2",
        // which loads "2_2.png". A name with no "x" gives the whole name.
        string id = img.name.Substring(img.name.LastIndexOf("x") + 1);

        var path = "Assets/Preload/present_popup/" + id + "_2.png";
        StartCoroutine(WFrame.AssetKit.LoadSpriteAsync(path, (obj) =>
            {
                img.sprite = obj;
                img.SetNativeSize();
            }));

        // Starts the reward from the chosen box's position, which ShowRewardAnim then animates
        // from.
        reward.rectTransform.anchoredPosition = img.rectTransform.anchoredPosition;

        // Picks a group uniformly, then an index in its inclusive range, since Random.Range with
        // ints excludes its upper bound. For example, path "a/", fromIndex 1, toIndex 5 and a roll
        // of 3 load "a/3.png".
        var data = newdatas[UnityEngine.Random.Range(0, newdatas.Length)];
        var r = UnityEngine.Random.Range(data.fromIndex, data.toIndex + 1);
        var path1 = data.path + r + ".png";
        print(path1);
        StartCoroutine(WFrame.AssetKit.LoadSpriteAsync(path1, (obj) =>
       {
           reward.color = Color.white;
           reward.sprite = obj;
           reward.SetNativeSize();
       }));
        // Continuing the example, an id of "hat" with index 3 stores the key "hat2". Its value is
        // the current DateTime ticks.
        var itemid = data.id + (r - 1);
        print(itemid);
        PlayerPrefs.SetString(itemid, DateTime.Now.Ticks.ToString());
        PlayerPrefs.Save();

        StartCoroutine(ShowRewardAnim());
    }

    void checkAllNewdatas()
    {
        //一个图一个图的去加载
        foreach (var data in newdatas)
        {
            for (int i = data.fromIndex; i < data.toIndex + 1; i++)
            {
                var path = data.path + i;
                print(path);
                StartCoroutine(WFrame.AssetKit.LoadSpriteAsync(path, (obj) =>
                {
                    print(obj);
                }));
            }
        }

    }

    IEnumerator ShowRewardAnim()
    {
        AudioManager.Instance.PlaySoundEffect("UI/magic");
        //第一个标题隐藏
        title1.gameObject.SetActive(false);
        title2.gameObject.SetActive(true);

        //reward.make scale
        reward.transform.localScale = UnityEngine.Vector3.zero;
        // The reward grows from zero to full size over 1 s while rising to y 70. The second move
        // starts after 1.2 s, once the first has ended, and the coroutine waits until it lands at
        // y -80, about 2.2 s in.
        reward.transform.DOScale(1, 1f);

        //reward anim
        reward.rectTransform.DOAnchorPos(new Vector2(0, 70), 1f).SetEase(Ease.OutSine);
        yield return reward.rectTransform.DOAnchorPos(new Vector2(0, -80), 1f).SetEase(Ease.InSine).SetDelay(1.2f).WaitForCompletion();

        box1.DOFade(0, 0.3f);
        box2.DOFade(0, 0.3f);
        box3.DOFade(0, 0.3f);

        paticle.transform.position = reward.transform.position;
        paticle.Play();
        // Pulses the reward between 1 and 1.5 scale without end while the particles play for the 3
        // s wait.
        reward.transform.DOScale(1.5f, 0.75f).SetLoops(-1, LoopType.Yoyo);
        //等待特效播放
        yield return new WaitForSeconds(3);
        if (OnComplete != null)
        {
            OnComplete();
        }

        if (autoMap)
        {
            //切换场景
            Loading.Create("MapPage");
        }
    }
}
