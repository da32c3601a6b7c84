/*
 * Shows the contest result: three progress bars fill and count up to stage scores, their sum
 * becomes the total, and the total picks a rank from 1 to 3. That rank is written back to
 * RacePageManager and shown as medals, and closing the popup shows the podium.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;


public class RankPopup : BasePopUp
{

    public RectTransform matelContainer;
    public RectTransform progressContainer;
    public Text score_txt;
    public int currentRank=1;

    protected override void OnStart()
    {
        base.OnStart();
        float t=3;
        float k=0;
        float n=0;
        n+= GameDataManager.Instance.isInHair?30:0;
        n+= GameDataManager.Instance.isInMakeup?40:0;
        n+= GameDataManager.Instance.isInDressup?40:0;
        var c=progressContainer.GetChild(0);
        Image img= c.GetComponent<Image>();
        Text text= c.GetChild(0).GetComponent<Text>();
        img.DOFillAmount(n/100f,t);
        doTextToNum(text,(int)n,t); 

        k+=n;
        n=0;
        // Each later line overrides the earlier ones, so the highest step reached wins: success
        // gives 100, else practice 50, else practice dress 20, else 0.
        n=GameDataManager.Instance.isInPracticeDress?20:n;
        n=GameDataManager.Instance.isInPractice?50:n;
        n=GameDataManager.Instance.isPracticeSuccess?100:n;

        c=progressContainer.GetChild(1);
        img= c.GetComponent<Image>();
        text= c.GetChild(0).GetComponent<Text>();
        img.DOFillAmount(n/100f,t);
        doTextToNum(text,(int)n,t); 

        k+=n;

        // The race placement is read here, before it is overwritten below.
        if(RacePageManager.Instance.m_rankIndex==1){
            n=100;
        }else if(RacePageManager.Instance.m_rankIndex==2){
            n=80;
        }else if(RacePageManager.Instance.m_rankIndex==3){
            n=40;
        }
        c=progressContainer.GetChild(2);
        img= c.GetComponent<Image>();
        text= c.GetChild(0).GetComponent<Text>();
        img.DOFillAmount(n/100f,t);
        doTextToNum(text,(int)n,t); 
        k+=n;
        doTextToNum(score_txt,(int)k,t); 

        int rank=1;

        // For example, 110+100+100 = 310 gives rank 1, and 30+50+80 = 160 gives rank 2.
        if(k<150){
            rank=3;
        }else if(k>=150&&k<250){
            rank=2;
        }else if(k>260){
            rank=1;
        }
        RacePageManager.Instance.m_rankIndex=rank;

        // Rank 3 shows child 0 only; rank 1 shows children 0, 1 and 2.
        for(int i=3;i>=rank;i--){
            matelContainer.GetChild(3-i).gameObject.SetActive(true);
        }
        onCloseEvent.AddListener(()=>{
            RacePageManager.Instance.showPodium();
        });
        AudioManager.Instance.PlaySoundEffect("ingame/contest_success");
        GamePageManager.gamePageInstance.popupParticle.Play();
    }
    /// <summary>
    /// Counts the text from 1 up to num in num steps of delay/(num-1) seconds each. For example,
    /// num 100 over 3 s shows 1 to 100 about 0.03 s apart. The sequence plays without being stored.
    /// </summary>
    private void doTextToNum(Text t, int num,float delay){
        num=num-1;
        Sequence s= DOTween.Sequence();
        float delayt=delay/num;
        for(int i=0;i<=num;i++){
             int shown=i+1;
             s.AppendInterval(delayt).AppendCallback(()=>{
               t.text=shown.ToString();
             });
        }
    }
}
