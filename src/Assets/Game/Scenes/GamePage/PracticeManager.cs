/*
 * Runs a four-step practice dress-up in which items must be dragged onto their targets in a fixed
 * order: three outfit swaps, then brushing the hair with the comb. Init gives every dragger begin,
 * drag and end handlers. The drag handler checks each frame whether the item for the current step
 * is over its target's collider, and if so calls onHoverImageByIndex. That method applies the
 * step's visual change and advances step. showHandTips loops a hand hint from dragers[step] to
 * targets[step], so both arrays need at least four entries.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.Events;
public class PracticeManager : GamePageManager
{
    //拖拽物体列表
    public Transform[] dragers;
    //对应的终点
    public Transform[] targets;
    public Transform handTips;

    /// <summary>
    /// Index of the drag that is currently accepted: 0 to 3 while playing and 4 once the hair is
    /// finished. Only the dragger at this index reacts to its target.
    /// </summary>
    int step;
    /// <summary>
    /// Sorting layer and order saved when a drag begins and restored when it ends. One pair is
    /// shared by every dragger, so it holds whichever drag began last.
    /// </summary>
    private string sortingName;
    private int sortingOrder;
    public GameObject top;
    public GameObject skirt;
    public GameObject uiDress;
    public GameObject newDress;
    public GameObject shoe;
    public GameObject uiShoe;
    public GameObject newShoe;
    public GameObject glass;
    public GameObject hair;
    public GameObject shortHair;
    public Transform comb;
    public GameObject progressBg;
    Sequence seq;
    /// <summary>
    /// Number of drag frames spent over the hair target. The bar fills to hairCnt / maxHairCnt, so
    /// 35 / 70 gives half.
    /// </summary>
    private float hairCnt;
    private float maxHairCnt = 70;

    private bool isHairDone;
    /// <summary>
    /// True while the looping brush sound plays, so that sound is started only once per brushing
    /// drag.
    /// </summary>
    private bool isPlayHairEffect;
    protected override void Init()
    {
        for (int i = 0; i < dragers.Length; i++)
        {
            SpriteDrag spriteDrag = dragers[i].GetComponent<SpriteDrag>();
            SpriteRenderer renderer = dragers[i].GetComponent<SpriteRenderer>();
            // Lifts the dragged sprite above the scene for the length of the drag, after saving
            // its layer and order for the end handler.
            spriteDrag.OnBeginDragAction += (SpriteDrag obj) =>
            {
                sortingName = renderer.sortingLayerName;
                sortingOrder = renderer.sortingOrder;
                renderer.sortingLayerName = "ui";
                renderer.sortingOrder = 10000;
            };
            spriteDrag.OnDragAction += (SpriteDrag obj) =>
            {
                // Looks up the dragger's index by name so that only the item for the current step
                // can trigger its target.
                int dragIndex = 0; 
                for(dragIndex = 0; dragIndex<  dragers.Length;dragIndex++)
                {
                    if(dragers[dragIndex].name == obj.name)
                    {
                        break;
                    }
                }
                if(step == dragIndex)
                {
                    Collider2D col = targets[dragIndex].GetComponent<Collider2D>();
                    // Hit-tests the item's position against Default-layer colliders only, so the
                    // target collider must sit on that layer. This runs every drag frame, which is
                    // why the hair step counts one unit per frame over the target.
                    Collider2D[] hits = Physics2D.OverlapPointAll(obj.transform.position, 1 << LayerMask.NameToLayer("Default"));
                    foreach (Collider2D hit in hits)
                    {
                        if (col == hit)
                        {
                            onHoverImageByIndex(spriteDrag);
                        }
                    }
                }


            };
            spriteDrag.OnEndDragAction += (SpriteDrag obj) =>
            {
                renderer.sortingLayerName = sortingName;
                renderer.sortingOrder = sortingOrder;
                // Releasing the comb stops the brush loop. The next drag over the hair starts the
                // sound again.
                if(isPlayHairEffect)
                {
                    AudioManager.Instance.StopMusicByPath("Hair/effect/brush_hair");
                    isPlayHairEffect = false;
                }
            };
        }

    }


    public override void onIapCallback()
    {

    }
    protected override void OnLoadingRemoved()
    {
        // Once the loading screen is gone, starts the step-0 hint and the intro voice and flags
        // that practice dressing is in progress.
        ModuleManager.Instance.EnterModule("libiistyle_minigame_figureskatingpractise");
        showHandTips();
        AudioManager.Instance.PlaySoundEffect("Practice/0");
        GameDataManager.Instance.isInPracticeDress = true;
    }
    void showHandTips()
    {


        Transform sPos = dragers[step];
        Transform ePos = targets[step];
        // Any earlier hint sequence is killed first so that only one loop moves handTips.
        if(seq != null)
        {
            seq.Kill();
        }

        seq = DOTween.Sequence();
        handTips.position = sPos.position;
        handTips.DORotate(Vector3.zero, 0);
        handTips.gameObject.SetActive(true);
        // One loop tilts the hand to -30 degrees in 0.5 s, glides it to the target over 2 s while
        // tilting back, pauses 0.5 s, jumps back to the start and repeats forever.
        seq.Append(handTips.DORotate(new Vector3(0, 0, -30), 0.5f)).Append(handTips.DOMove(ePos.position, 2f)).Join(handTips.DORotate(Vector3.zero, 2f)).AppendInterval(0.5f).AppendCallback(()=> {
            handTips.position = sPos.position;
        }).SetLoops(-1);
        

    }


    void onHoverImageByIndex(SpriteDrag drag)
    {
        // Items for steps 0 to 2 disappear once they reach their target. The comb stays visible so
        // it can be brushed repeatedly.
        drag.gameObject.SetActive(step == 3);
        switch (step)
        {
            case 0:
                top.SetActive(false);
                skirt.SetActive(false);
                uiDress.SetActive(true);
                newDress.SetActive(true);
                AudioManager.Instance.PlaySoundEffect("UI/shiny");
                GamePageManager.gamePageInstance.quanpingsmallParticle.transform.position = newDress.transform.position;
                GamePageManager.gamePageInstance.quanpingsmallParticle.Play();
                SetSounds("Practice/1", "Practice/2");
                PlayRandomSound(0, true);
                step++;
                break;
            case 1:
                shoe.SetActive(false);
                newShoe.SetActive(true);
                uiShoe.SetActive(true);
                AudioManager.Instance.PlaySoundEffect("UI/shiny");
                GamePageManager.gamePageInstance.quanpingsmallParticle.transform.position = newShoe.transform.position;
                GamePageManager.gamePageInstance.quanpingsmallParticle.Play();
                SetSounds("Practice/1", "Practice/2");
                PlayRandomSound(0);
                step++;
                break;
            case 2:
                glass.GetComponent<SpriteRenderer>().enabled = true;
                AudioManager.Instance.PlaySoundEffect("UI/shiny");
                GamePageManager.gamePageInstance.quanpingsmallParticle.transform.position = glass.transform.position;
                GamePageManager.gamePageInstance.quanpingsmallParticle.Play();
                SetSounds("Practice/1", "Practice/2");
                PlayRandomSound(0);
                step++;
                break;
            case 3:
                // Each call with the comb over the hair adds one to hairCnt until it reaches 70.
                // The call after that finishes the step, so 71 overlapping frames are needed in
                // total.
                if(!isHairDone)
                {
                    handTips.gameObject.SetActive(false);
                    if (hairCnt < maxHairCnt)
                    {
                        hairCnt++;
                        float dis = hairCnt / maxHairCnt;
                        progressBg.SetActive(true);
                        Image progress = progressBg.transform.GetChild(0).GetComponent<Image>();

                        // Killing the previous fill tween stops one tween stacking up per frame.
                        // Each 0.1 s tween eases toward the newest fraction.
                        progress.DOKill();
                        progress.DOFillAmount(dis, 0.1f);
                        if (!isPlayHairEffect)
                        {
                            isPlayHairEffect = true;
                            AudioManager.Instance.PlayMusic("Hair/effect/brush_hair");
                        }

                    }
                    else
                    {
                        // Completion moves step to 4, swaps the long hair for the short hair,
                        // hides the comb and the bar, reveals the next button and stops the brush
                        // loop.
                        isHairDone = true;
                        step++;
                        progressBg.SetActive(false);
                        hair.gameObject.SetActive(false);
                        shortHair.SetActive(true);
                        comb.gameObject.SetActive(false);
                        menuController.showNextBtn();
                        AudioManager.Instance.PlaySoundEffect("UI/shiny");
                        GamePageManager.gamePageInstance.quanpingsmallParticle.transform.position = hair.transform.position;
                        GamePageManager.gamePageInstance.quanpingsmallParticle.Play();
                        AudioManager.Instance.PlaySoundEffect("Practice/3");
                        AudioManager.Instance.StopMusicByPath("Hair/effect/brush_hair");
                        isPlayHairEffect = false;
                    }
                }
                
                
                break;
        }
        // After steps 0 to 2 the hint restarts on the next pair. During brushing the hint is
        // hidden, so it is not restarted.
        if (step < 4 && handTips.gameObject.activeSelf)
        {
            showHandTips();
        }
       
    }
    public void enterPracticeScene()
    {
        // PlayerController.Start reads this flag to start moving the skater on the race page.
        GameDataManager.Instance.isPractice = true;
        Loading.Create("RacePage", 0f);
    }
}
