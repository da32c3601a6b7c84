/*
 * Drives one timed press prompt on the race page: a button face slides along a fixed curve while a
 * five-segment line fills behind a moving spark, and the player either presses in time or lets it
 * run out. Start builds both tween sequences, and if nothing kills seq a miss is shown after about
 * 4 seconds and the object destroys itself. onPress kills seq, drains the line while adding score,
 * and leaves cleanup to RacePageManager's animation callback. onClick grays the prompt and flashes
 * miss without stopping seq. Both handlers do nothing once the race is finished.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class PressButtonController : MonoBehaviour
{
    public Image bottom;
    public Image top;
    public Image shiny;
    public Image top_l;
    public Image miss;
    public Image good;
    public Image cool;
    public Image perfect;
    public Image bing;

    public RectTransform[] lines;
    public RectTransform container;

    /// <summary>
    /// Local positions for top, ending at the origin; Start spreads one second evenly over these 12
    /// points, about 0.083 s per move.
    /// </summary>
    private Vector3[] waypoints = new Vector3[]{
        new Vector3(-118.0838f,135.2697f,0),
        new Vector3(-118.616f,128.351f,0),
        new Vector3(-120.1933f,104.642f,0),
        new Vector3(-117.8946f,76.72678f,0),
        new Vector3(-108.0219f,50.29887f,0),
        new Vector3(-93.38622f,24.04622f,0),
        new Vector3(-76.67972f,5.164188f,0),
        new Vector3(-62.39037f,-7.820202f,0),
        new Vector3(-44.21191f,-16.07714f,0),
        new Vector3(-25.25614f,-15.07368f,0),
        new Vector3(-11.43799f,-8.951477f,0),
        new Vector3(0,0,0)
    };

    private RectTransform currentLine;

    /// <summary>
    /// Treated as 1-based: Start loads sprite currentType.png and uses lines[currentType - 1], and
    /// onPress passes it to playAnimationByIndex.
    /// </summary>
    public int currentType;

    private Sequence seq;

    private Sequence lineSeq;

    /// <summary>
    /// Counts how many waypoints top has reached, raised by a callback after each move in seq.
    /// </summary>
    private int movePathCnt;

    /// <summary>
    /// Set by the first accepted onPress; it blocks repeat presses and starts the countdown in
    /// Update.
    /// </summary>
    private bool isPress;

    /// <summary>
    /// Stops a second Destroy, since both Update and the playAnimationByIndex callback can destroy
    /// this object.
    /// </summary>
    private bool isDestory;

    private float destoryCnt = 5f;

    // Start is called before the first frame update
    void Start()
    {
        float delay = 0.2f;
        var bingRect = bing.GetComponent<RectTransform>();
        bingRect.localScale = Vector3.one * 0.3f;
        var seqt = DOTween.Sequence();
        // Spark pulse: scale 0.3 to 0.1 with a 270 degree turn over 0.2 s, then back, yoyoing
        // forever.
        seqt.Append(bingRect.DOScale(0.1f, delay)).Join(bingRect.DORotate(new Vector3(0,0,270),delay))
        .Append(bingRect.DOScale(0.3f, delay)).Join(bingRect.DORotate(Vector3.zero,delay))
        .SetLoops(-1, LoopType.Yoyo);
        
        delay = 1f;

        int wLen = waypoints.Length;

        // Timeline without a press: 1 s along the path, 1 s wait, miss shown, 2 s wait, then
        // prompts re-enabled and the object destroyed, about 4 s in all.
        seq = DOTween.Sequence();

        foreach(var p in waypoints)
        {
            seq.Append(top.transform.DOLocalMove(p, delay/wLen).SetEase(Ease.Linear));
            seq.AppendCallback(()=>{
                movePathCnt++;
            });
        }
        seq.AppendCallback(()=>{

        });
        seq.AppendInterval(1f);
        seq.AppendCallback(()=>{
            miss.transform.DOScale(1f,0.2f).SetEase(Ease.OutBack);
            container.gameObject.SetActive(false);
            AudioManager.Instance.PlaySoundEffect("ingame/miss", 1f, 0f);
        });
        seq.AppendInterval(2f);
        seq.AppendCallback(()=>{
            RacePageManager.Instance.setCanAddPBtn(true);
            Destroy(gameObject);
        });

        top.transform.DOScale(1f, delay);
        bottom.transform.DOScale(1.3f, 0.5f).OnComplete(()=>{
            bottom.transform.DOScale(1f, 0.3f);
        });

        // The line callbacks below capture this variable, so it must stay 0.25 for the rest of
        // Start.
        delay = 0.25f;

        int idx = currentType;
        StartCoroutine(WFrame.AssetKit.LoadSpriteAsync ("Assets/Game/Scenes/RacePage/PracticeBtn/" + idx + ".png", (Sprite spt) => {
            top.sprite = spt;
            top.SetNativeSize();
        }));

        // Throws if currentType is 0 or larger than lines.Length.
        var bLine = lines[idx-1];
        bLine.gameObject.SetActive(true);

        lineSeq = DOTween.Sequence();

        // Fills segments from child 4 down to child 0, 0.25 s each (1.25 s total); each callback
        // reparents the spark to that segment and slides it from x -40 to 35 while the fill runs.
        for(int j = 4;j >= 0; j--)
        {
            var img = bLine.GetChild(j).GetComponent<Image>();
            lineSeq.AppendCallback(()=>{
                bing.transform.SetParent(img.transform);
                var bRect = bing.GetComponent<RectTransform>();
                bRect.DOKill();
                bRect.anchoredPosition = new Vector2(-40f,0);
                bRect.DOAnchorPosX(35,delay).SetEase(Ease.Linear);
            })
            .Append(img.DOFillAmount(1,delay).SetEase(Ease.Linear));
        }

        lineSeq.AppendCallback(()=>{
            bing.gameObject.SetActive(false);
        });
        currentLine = bLine;
    }

    // Update is called once per frame
    void Update()
    {
        if(isDestory)
        {
            return;
        }
        if(isPress)
        {
            // Destroys the object 5 s after a press unless the animation callback already did.
            destoryCnt -= Time.deltaTime;
            if(destoryCnt < 0)
            {
                isDestory = true;
                Destroy(gameObject);
            }
        }
    }

    public void onClick()
    {
        if (RacePageManager.Instance.isRaceFinish) {
            return;
        }
        AudioManager.Instance.StopMusicByPath("ingame/perfect");
        // Stops the line fill only; seq keeps running, so the timed miss and destroy still follow.
        lineSeq.Pause().Kill();
        bottom.DOColor(Color.gray, 0.1f);
        top.DOColor(Color.gray, 0.1f);
        top_l.DOColor(Color.gray, 0.1f);
        shiny.gameObject.SetActive(false);
        bing.gameObject.SetActive(false);
        var currentImgs = currentLine.GetComponentsInChildren<Image>();
        foreach(var currentImg in currentImgs)
        {
            currentImg.DOColor(Color.gray, 0.1f);
        }

        miss.gameObject.SetActive(true);
        miss.DOKill();
        // Restarts the miss pop from zero scale, so repeated clicks replay it.
        miss.transform.localScale = Vector3.zero;
        miss.transform.DOScale(Vector3.one,0.5f).OnComplete(()=>{
            miss.gameObject.SetActive(false);
        });
    }

    public void onPress()
    {
        if (RacePageManager.Instance.isRaceFinish) {
            return;
        }
        if(isPress)
        {
            return;
        }
        AudioManager.Instance.PlayMusic("ingame/perfect", 1f, true, false);
        float delay = 0.5f;
        // Killing the path sequence here means its timed miss and self-destroy never run.
        seq.Pause().Kill();

        top.gameObject.SetActive(false);
        top_l.gameObject.SetActive(true);
        top_l.transform.DOScale(1.1f, delay).SetLoops(-1, LoopType.Yoyo);      

        shiny.gameObject.SetActive(true);  
        shiny.transform.DOScale(0.8f, delay).SetLoops(-1, LoopType.Yoyo);
        shiny.transform.DORotate(Vector3.zero, delay / 2).SetLoops(-1, LoopType.Restart);     

        lineSeq.Kill();

        lineSeq = DOTween.Sequence();

        // Snaps each segment full, then drains them from child 0 to 4: per segment a 0.1 s wait
        // plus a 0.5 s drain with the spark sliding from 35 to -40, then +5 score and a perfect
        // pop, so 3 s and 25 points in all.
        for(int i = 0; i < 5; i++)
        {
            var img = currentLine.GetChild(i).GetComponent<Image>();
            img.DOKill();
            img.DOFillAmount(1,0);

            lineSeq.AppendInterval(0.1f).AppendCallback(()=>{
                bing.gameObject.SetActive(true);
                var bRect = bing.transform as RectTransform;
                bRect.SetParent(img.transform);
                bRect.DOKill();
                bRect.anchoredPosition = new Vector2(35f,0);
                bRect.DOAnchorPosX(-40,delay).SetEase(Ease.Linear);
            }).Append(img.DOFillAmount(0,delay).SetEase(Ease.Linear))
            .AppendCallback(()=>{
                RacePageManager.Instance.m_score += 5;
                perfect.gameObject.SetActive(true);
                perfect.DOKill();
                perfect.transform.localScale = Vector3.zero;
                perfect.transform.DOScale(Vector3.one,0.3f).OnComplete(()=>{
                    perfect.gameObject.SetActive(false);
                });
            });
        }

        // After a final 0.5 s (3.5 s after the press) the spark hides, the object goes inactive
        // and the looping perfect music stops.
        lineSeq.AppendInterval(0.5f).AppendCallback(()=>{
            bing.gameObject.SetActive(false);
        }).AppendCallback(()=>{
            gameObject.SetActive(false);
            AudioManager.Instance.StopMusicByPath("ingame/perfect");
        });

        isPress = true;

        // When the animation ends, prompts are allowed again and the object is destroyed, unless
        // Update's countdown got there first.
        RacePageManager.Instance.playAnimationByIndex(currentType,()=>{
            RacePageManager.Instance.setCanAddPBtn(true);
            if(isDestory)
            {
                return;
            }
            Destroy(gameObject);
            isDestory = true;
        });
    }

}
