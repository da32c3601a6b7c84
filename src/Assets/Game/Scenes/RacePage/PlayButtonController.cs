/*
 * Runs one timing button in the race. A ring travels along eleven fixed points in one second, and
 * a tap scores by how far along the path it has gone. Left untapped, the sequence shows a miss one
 * second after the path ends and destroys the button two seconds later. A tap kills that sequence,
 * adds 1, 3 or 5 to the race score and asks RacePageManager to play animation 5. Whichever comes
 * first, that callback or the three-second timer in Update, destroys the object.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;
public class PlayButtonController : MonoBehaviour
{
    //光圈，开场底图，开场顶图，闪光
    public Image bottom;
    public Image top;
    public Image shiny;
    public Image bottom_l;
    public Image top_l;
    public Image miss;
    public Image good;
    public Image cool;
    public Image perfect;
    public Image  bing;
    public RectTransform container;
    Sequence seq;
    Vector3[] waypoints = new  Vector3[] { new Vector3(-118.08385f,135.2697f,0),new Vector3(-118.616f,128.351f,0),
    new Vector3(-120.1933f,104.642f,0),
    new Vector3(-117.8946f,76.72678f,0),new Vector3(-108.0219f,50.29887f,0),
    new Vector3(-93.38622f,24.04622f,0),
    new Vector3(-76.67972f,5.164188f,0),
    new Vector3(-62.39037f,-7.820202f,0),
    new Vector3(-44.21191f,-16.07714f,0),
    new Vector3(-25.25614f,-15.07368f,0),
    new Vector3(-11.43799f,-8.951477f,0)};
    /// <summary>
    /// Count of waypoints the ring has reached. Each segment's callback adds one after the segment
    /// finishes.
    /// </summary>
    private int movePathCnt = 0;
    private bool isClick;
    /// <summary>
    /// Stops Update and the animation callback from both destroying the object.
    /// </summary>
    private bool isDestory;
    
    /// <summary>
    /// Seconds left after a tap before Update destroys the button.
    /// </summary>
    float totalTime = 3f;
    // Start is called before the first frame update
    void Start()
    {
        float delay = 1f;
        int len = waypoints.Length;
        seq = DOTween.Sequence();
        foreach (var value in waypoints)
        {
            // Each segment takes 1/11 s, so the path ends at 1 s with movePathCnt at 11.
            seq.Append(top.transform.DOLocalMove(value, delay / len).SetEase(Ease.Linear));
            seq.AppendCallback(() =>
            {
                movePathCnt++;
            });



        }
        seq.AppendCallback(() =>
        {
            bottom_l.gameObject.SetActive(true);
            top_l.gameObject.SetActive(true);
        }).AppendInterval(1f).AppendCallback(() =>
        {
            miss.transform.DOScale(1, 0.2f).SetEase(Ease.OutBack);
            container.gameObject.SetActive(false);
            AudioManager.Instance.PlaySoundEffect("ingame/miss");
        }).AppendInterval(2).AppendCallback(()=> {

            RacePageManager.Instance.setCanAddPBtn(true);
            Destroy(this.gameObject);
        });

        top.transform.DOScale(1, delay);
        top.transform.DORotate(new Vector3(0, 0, 180), delay);

        // The base pulses to 1.3 and back over 0.8 s. The glow then scales in the remaining 0.2 s
        // of the one-second window while it rotates.
        bottom.transform.DOScale(1.3f, 0.5f).OnComplete(() =>
        {
            bottom.transform.DOScale(1.0f, 0.3f).OnComplete(() =>
            {
                shiny.gameObject.SetActive(true);
                shiny.transform.DOScale(0.74f, delay - 0.8f);
                shiny.transform.DORotate(new Vector3(0, 0, 180), delay);
            });
        });



    }

    // Update is called once per frame
    void Update()
    {
        if(isClick)
        {
            totalTime -= Time.deltaTime;
            if(totalTime < 0)
            {
                if(isDestory)
                {
                    return;
                }
                isDestory = true;
                Destroy(this.gameObject);
            }
        }
    }
    public void onClick()
    {
        if(RacePageManager.Instance.isRaceFinish)
        {
            return;
        }
        // A second tap is ignored, and so is any tap after the race has finished.
        if(isClick)
        {
            return;
        }
        isClick = true;

        GamePageManager.gamePageInstance.SetSounds(new string[] { "Practice/skating_practice1", "Practice/skating_practice1" });
        GamePageManager.gamePageInstance.PlayRandomSound(0, true);

        // Killing seq stops the ring and cancels the pending miss and destroy callbacks.
        seq.Kill();
        top.gameObject.SetActive(false);
        shiny.gameObject.SetActive(false);

        bing.transform.DOScale(1.0f, 0.5f).SetEase(Ease.OutBack);

        Transform showTarget;
        int score = 0;
    
        // A tap at 0.5 s comes after five segments, so movePathCnt is 5 and the result is cool for
        // 3 points. Zero to 3 gives good, and 8 or more gives perfect.
        if (movePathCnt < 4)
        {
            showTarget = good.transform;
            score = 1;
            AudioManager.Instance.PlaySoundEffect("ingame/good");
        }
        else if (movePathCnt < 8)
        {
            showTarget = cool.transform;
            score = 3;
            AudioManager.Instance.PlaySoundEffect("ingame/cool");
        }
        else
        {
            showTarget = perfect.transform;
            score = 5;
            AudioManager.Instance.PlaySoundEffect("ingame/perfect");
        }

        RacePageManager.Instance.m_score += score;
       
        showTarget.DOScale(1, 0.4f).SetDelay(0.1f).SetEase(Ease.OutBack).OnComplete(() => {
            this.gameObject.SetActive(false);
        });
        // Calling setCanAddPBtn(true) here, as on the miss path, lets RacePageManager add another
        // button.
        RacePageManager.Instance.playAnimationByIndex(5, delegate () {
            RacePageManager.Instance.setCanAddPBtn(true);
            if (isDestory)
            {
                return;
            }
            isDestory = true;
            Destroy(this.gameObject);
        });
        
    }
}
