/*
 * Drives the level map: it hides locks already opened by video, loops a hand hint over random
 * locks, and turns taps on level nodes into scene loads or an unlock popup. Nodes are named by
 * their level number, and level_locks[k] belongs to the node for level k + 2, since level 1 has no
 * lock. OnClick either starts goScene for an open level or stores currentId and opens the popup.
 * The popup's unlock callback hides the lock and saves its key. Once a load has started, isGoScene
 * blocks further taps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.Events;

public class MapPageViewController : MonoBehaviour
{
    public  Particle2DSystem particle2D;
    public Transform handTips;
    public GameObject[] level_locks;
    public Transform container;
    public BoxCollider2D shopCollider;
    /// <summary>
    /// Prefix of the saved unlock keys. A key ends with the level number minus one, so node 3 uses
    /// MapLevel_2.
    /// </summary>
    public string vedioKey = "MapLevel_";
    /// <summary>
    /// Level number minus one for the locked node tapped last. unlock hides level_locks[currentId -
    /// 1] and saves vedioKey + currentId.
    /// </summary>
    int currentId;
    private bool isGoScene;
    private bool isClick;
    private Sequence handTipsSeq;
    void Start()
    {

        // Until map level 8 is unlocked, taps on the level nodes and on the shop are disabled by
        // turning off their colliders.
        if (UnlockManager.instance.GetUnlockMapLevel() < 8)
        {
            foreach (GameObject obj in level_locks)
            {
                obj.transform.parent.GetComponent<BoxCollider2D>().enabled = false;
            }
            shopCollider.enabled = false;

        }

        foreach (GameObject obj in level_locks)
        {
            // Node names are parsed as integers, so a parent named 3 reads the key MapLevel_2.
            // int.Parse throws if a name is not a number.
            string key = vedioKey + (int.Parse(obj.transform.parent.name ) -1);
            if(UnlockManager.instance.GetVedioStatueByID(key))
            {
                obj.SetActive(false);
            }
        }

        // The hint loop waits 2 s, shows the hand over a random lock for 3 s, hides it and
        // repeats. OnDestroy kills the loop so its callbacks stop touching handTips.
        Sequence seq = handTipsSeq = DOTween.Sequence();
        seq.AppendInterval(2).AppendCallback(() =>
        {
            handTips.gameObject.SetActive(true);
            handTips.position = level_locks[Random.Range(0, level_locks.Length)].transform.position;
        }).AppendInterval(3).AppendCallback(() => {
            handTips.gameObject.SetActive(false);
        }).SetLoops(-1);

    }

    void OnDestroy()
    {
        if (handTipsSeq != null)
            handTipsSeq.Kill();
    }

    void ShowVideoAlert()
    {
        IapPopUp popup = BasePopUp.Show<IapPopUp>("MiniIapPopup");
       
        popup.shopType = IapPopUp.IapShopType.Full_Level;
        // The popup receives the key built from currentId + 1 and calls unlock on success.
        popup.SetVideoUnlockCallback(vedioKey +( currentId +1 ),unlock);
        popup.onCloseEvent.AddListener(() =>
        {

        });

    }


    public void unlockAllLevel()
    {
        foreach(GameObject obj in level_locks)
        {
            obj.SetActive(false);
        }

    }

    public  void unlock()
    {
        
        // Tapping node 3 sets currentId to 2, so this pulses level_locks[1] and saves MapLevel_2.
        // That is the key Start checks for that node on the next visit.
        Transform tf = level_locks[currentId  -1].transform;
        AudioManager.Instance.PlaySoundEffect("UI/KeyUnlock");
        MapPageManager.Instance.togetherParticle.transform.position = tf.position;
        MapPageManager.Instance.togetherParticle.Play();

                
        Sequence seq = DOTween.Sequence();

        // Both scale targets are computed here, before either tween runs. The lock therefore grows
        // by 0.2 and returns to its original uniform scale before it is hidden.
        seq.Append(tf.DOScale(tf.localScale.x  + 0.2f,0.2f));
        seq.Append(tf.DOScale(tf.localScale.x, 0.2f));
        seq.AppendCallback(() =>
        {
            tf.gameObject.SetActive(false);
        });
        seq.Play();

        UnlockManager.instance.SaveById(vedioKey +currentId);
    }
    private  void OnClick(SpriteLayerInputManager.TouchEvent evt)
    {
        Transform tf = evt.pressObject.transform;
        if (isGoScene)
        {
            return;
        }
        // Node numbering: 1 is practice, 2 to 6 are the activity pages, 7 is the race and 8 opens
        // the store popup. Any other number is ignored.
        int idx = int.Parse(tf.name);
    
        string scene = string.Empty;
        switch (idx)
        {
            case 1:
                GameDataManager.Instance.isPractice = true;
                scene = "PracticePage";
                break;
            case 2:
                scene = "SpaPage";
                break;
            case 3:
                scene = "HairPage";
                break;
            case 4:
                scene = "MakeupPage";
                break;
            case 5:
                scene = "DressPage";
                break;
            case 6:
                scene = "ShootPage";
                break;
            case 7:
                GameDataManager.Instance.isPractice = false;
                scene = "RacePage";
                break;
            case 8:
                BasePopUp.Show<IapPopUp>("IapPopUp");
                return;
            default:
                return;
        }

        // Level 1 is always open. Any other level is open once its lock, at index idx - 2, has
        // been hidden.
        if (idx == 1 || !level_locks[idx - 2].activeSelf )
        {
            StartCoroutine(goScene(scene, idx));
            MapPageManager.Instance.quanpingsmallParticle.transform.position = tf.position;
            MapPageManager.Instance.quanpingsmallParticle.Play();
            AudioManager.Instance.PlaySoundEffect("UI/shiny");
            isGoScene = true;
            moveToCenter(tf);
        }
        else
        {
            currentId = idx - 1;
            ShowVideoAlert();
        }
        

    }
    public void moveToCenter(Transform pos)
    {
    }
    /// <summary>
    /// Teach-mode taps use their own numbering from 1 to 5 and set the practice flag only for the
    /// first and last entries.
    /// </summary>
    public void onClickByTeachMode(Transform tf)
    {
        if (isGoScene)
        {
            return;
        }
        int idx = int.Parse(tf.name);
        string scene = string.Empty;
        switch (idx)
        {
            case 1:
                GameDataManager.Instance.isPractice = true;
                scene = "PracticePage";
                break;
            case 2:
            
                scene = "HairPage";
                break;
            case 3:
                scene = "MakeupPage";
                break;
            case 4:
                scene = "DressPage";
                break;
            case 5:
                GameDataManager.Instance.isPractice = false;
                scene = "RacePage";
                break;
            default:
                return;
        }
        moveToCenter(tf);
    }
    /// <summary>
    /// Plays the voice clip for the tapped level, waits one second, then hands the scene name to
    /// Loading.Create with a 0.5 delay argument.
    /// </summary>
    IEnumerator goScene(string name,int idx)
    {    
        AudioManager.Instance.PlaySoundEffect("Map/" + idx);
        yield return new WaitForSeconds(1.0f);
        Loading.Create(name, 0.5f);
    }
}
