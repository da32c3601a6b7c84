/*
 * Runs the photo-shoot page: Init hangs the saved makeup object on the player armature, and
 * StartGame dresses the armature from saved data. Choosing a backdrop in onChooseBg starts a
 * looping zoom-and-pan sequence and hooks showSuccessCamera to the camera click. Each of the first
 * three shots flies into a mission slot, and the third pauses the loop and reveals a three-photo
 * gallery. onClickSucPhoto enlarges one photo, onCloseSucPhoto restores it and offers a retry,
 * onRetry resumes the loop, and onRetryClose completes the level and loads the map.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;
using WFrame;
using System;
using System.IO;

public class ShootPageManager : GamePageManager
{
    
    private int shoot_bg=1;
    public static ShootPageManager Instance;
    public GameObject m_chooseBg;
    public Transform gameViewContainer;
    public RectTransform missionBg;
    public RectTransform photoContainer;
    public RawImage photo;
    public Image sucPhotoMask;
    public SpriteRenderer m_sptShootBg;
    public SpriteRenderer m_sptShootFont;
    public GameObject defaultMakeup;
    public RawImage[] sucPhotos;
    public Bones2D.Armature player;
    public RectTransform retryContainer;
    public GameObject retryShadow;
    private float[] scales=new float[]{0.33f,0.363f,0.373f};

    private Sequence gameViewSequence;
    /// <summary>
    /// Shots taken this round, from 0 to 3; successCnt-1 indexes both sucPhotos and missionBg's
    /// children, and onReset sets it back to 0.
    /// </summary>
    private int successCnt=0;
    /// <summary>
    /// Anchored position of the enlarged gallery card, saved in onClickSucPhoto and put back in
    /// onCloseSucPhoto.
    /// </summary>
    private  Vector2 pPos= Vector2.one;

     /// <summary>
     /// Makes onExitDesign act only once per page instance.
     /// </summary>
     private bool isAddData =false;
    protected override void Awake()
    {
        // Set before base.Awake, so Instance already holds this page while the base class runs.
        Instance=this;
        base.Awake();
    }
    protected override void Init()
    {
        if (null != GameDataManager.Instance.Makeup)
        {
            GameDataManager.Instance.Makeup.SetActive(true);
            var makeup = (player.GetAttachmentByName("makeup").transform);
            // Hides the armature's own makeup mesh so only the attached makeup object is drawn in
            // that slot.
            makeup.GetComponent<MeshRenderer>().enabled = false;
            GameDataManager.Instance.Makeup.transform.SetParent(makeup);
            GameDataManager.Instance.Makeup.transform.localPosition= new Vector3(0.044f, -0.853f, 0f);
            GameDataManager.Instance.Makeup.transform.localScale= Vector3.one *0.33f;
            GameDataManager.Instance.Makeup.transform.localRotation= new Quaternion(0, 0, 0, 0);
            GameDataManager.Instance.updateAllSortingForArmature(player);
        }
        StartGame();
    }

    protected override void OnLoadingRemoved()
    {
        ModuleManager.Instance.EnterModule("libiistyle_core_photoshoot", false);
    }

    protected override void OnUnlockContents()
    {

    }

    protected override void OnUnlockLevels()
    {

    }

    public override void onIapCallback()
    {

    }
    



    public void StartGame()
    {
         AudioManager.Instance.PlaySoundEffect("Shoot/0");
         AudioManager.Instance.PlaySoundEffect("Shoot/1",1f,1);
        GameDataManager.Instance.printSaveDatas();
        var top = GameDataManager.Instance.getDatasByKey(GameDataManager.SaveKey.top).path;
        var skirt = GameDataManager.Instance.getDatasByKey(GameDataManager.SaveKey.skirt).path;
        var shoe = GameDataManager.Instance.getDatasByKey(GameDataManager.SaveKey.shoe).path;
        var sock = GameDataManager.Instance.getDatasByKey(GameDataManager.SaveKey.glove).path;
        var hat = GameDataManager.Instance.getDatasByKey(GameDataManager.SaveKey.headwear).path;
        var earing = GameDataManager.Instance.getDatasByKey(GameDataManager.SaveKey.earring).path;

         print(" !!!!!!!!!!!!!!!!!! +++++ top idx :" + top+ " key :" +GameDataManager.Instance.m_dresssKey[0]);
         print(" !!!!!!!!!!!!!!!!!! +++++ skirt idx :" + skirt+ " key : " +GameDataManager.Instance.m_dresssKey[1]);
         
        // Missing saves fall back to item 1 for clothing and 0 for hat and earring; each value
        // must parse as an integer or int.Parse throws.
        top = top == null ? "1" : top;
        skirt = skirt == null ? "1" : skirt;
        shoe = shoe == null ? "1" : shoe;
        sock = sock == null ? "1" : sock;
        hat = hat == null ? "0" : hat;
        earing = earing == null ? "0" : earing;
        print(" !!!!!!!!!!!!!!!!!! +++++ top idx :" + top);
        print(" !!!!!!!!!!!!!!!!!! +++++ skirt idx :" + skirt);

        var target = player;
        GameDataManager.Instance.changeTop(target, int.Parse(top), false);
        GameDataManager.Instance.changeSkirt(target, int.Parse(skirt), false);
        GameDataManager.Instance.changeShoe(target, int.Parse(shoe), false);
        GameDataManager.Instance.changeSock(target, int.Parse(sock), false);
        GameDataManager.Instance.changeHeadwear(target,int.Parse(hat),false);
        GameDataManager.Instance.changeEarring(target, int.Parse(earing), false);

        var hair = GameDataManager.Instance.getDatasByKey(GameDataManager.SaveKey.hair).path;

        int hairNum = 0;

        // Takes the file name between the last '/' and the last '.', so ".../hair/12.png" gives
        // 12, and loads the same-numbered hair sprite into slot hair-1. hairNum keeps that number
        // for the front-hair case below.
        if (hair != null){
            int hairIndex = hair.LastIndexOf("/");
            int hairLastIndex = hair.LastIndexOf(".");

            int hairNums = int.Parse(hair.Substring(hairIndex+1, hairLastIndex-hairIndex-1));
            hairNum = hairNums;
            string path = "Assets/Game/Scenes/Dressup/Sprites/hair/hair/" + hairNums + ".png";
            print(path);
            StartCoroutine(AssetKit.LoadTextureAsync(path, (t) =>
            {
                target.ChangeSpriteFrame("hair-1", t, null, true);
            }));


        }
        hair = GameDataManager.Instance.getDatasByKey(GameDataManager.SaveKey.hair_f).path;
        if (hair != null){
            int hairIndex = hair.LastIndexOf("/");
            int hairLastIndex = hair.LastIndexOf(".");
            string path = "Assets/Game/Scenes/Dressup/Sprites/hair/hair_f/"+ int.Parse(hair.Substring(hairIndex+1, hairLastIndex-hairIndex-1))  + ".png";
            print(path);
            StartCoroutine(AssetKit.LoadTextureAsync(path, (t) =>
            {
                target.ChangeSpriteMesh("hair-0", t, null, true);
             }));
            
            
        }else {
            // With no front hair saved but a back hair chosen, hair-0 gets the dot texture in
            // place of a front-hair image.
            if(hairNum!=0){
            string path = "Assets/Game/Scenes/Dressup/Sprites/dot.png";
            StartCoroutine(AssetKit.LoadTextureAsync(path, (t) =>
            {
                player.ChangeSpriteMesh("hair-0", t, null, true);
            }));
            }
        }
    }

    private void showSuccessCamera(Texture2D t){
        // Only the first three shots count; later calls do nothing until onReset clears
        // successCnt. The sound played runs from Shoot/4 to Shoot/6.
        if(successCnt<3){
            BlockLayer.Show("BlockLayer2");
            successCnt++;
            AudioManager.Instance.PlaySoundEffect("Shoot/"+(3+successCnt));
            photo.texture=t;
            photo.SetNativeSize();
            RectTransform rf= photo.GetComponent<RectTransform>();
            // Scales the native-size photo to 768 units wide, so a 1536-pixel-wide texture gets
            // scale 0.5; the gallery copy below is scaled the same way.
            float num= 768/rf.sizeDelta.x;
            rf.localScale=Vector3.one*num;

            sucPhotos[successCnt-1].texture=t;
            sucPhotos[successCnt-1].SetNativeSize();
            rf= sucPhotos[successCnt-1].GetComponent<RectTransform>();
             num= 768/rf.sizeDelta.x;
            rf.localScale=Vector3.one*num;

            Vector3 toPos=missionBg.GetChild(successCnt-1).position;
            photoContainer.gameObject.SetActive(true);
            photoContainer.DOScale(1,0.2f);
            photoContainer.DOAnchorPos(Vector2.zero,0);
            // The photo pops to full size at the centre, waits 1 s, then moves to its mission slot
            // while shrinking to 0 over 0.5 s. BlockLayer2 is removed only when that shrink
            // completes.
            photoContainer.DOMove(toPos,0.5f).SetDelay(1);
            photoContainer.DOScale(0,0.5f).SetDelay(1).OnComplete(()=>{
                BlockLayer.Remove();
                photoContainer.gameObject.SetActive(false);
                missionBg.GetChild(successCnt-1).gameObject.SetActive(true);
                AudioManager.Instance.PlaySoundEffect("Effect/skip");
                // After the third shot, each gallery card jumps 1364 up at once and slides back
                // down with a 0.1 s stagger. The mask then fades to half, and the camera loop
                // pauses until onRetry.
                if(successCnt==3){
                    for(int i =0;i<3;i++){
                        RectTransform r= sucPhotos[i].transform.parent.parent as RectTransform;
                    r.gameObject.SetActive(true);
                    float y= r.anchoredPosition.y;
                    r.DOAnchorPosY(y+1364,0);
                    r.DOAnchorPosY(y,0.5f).SetDelay(i*0.1f);
                    }
                    sucPhotoMask.gameObject.SetActive(true);
                    sucPhotoMask.DOFade(0.5f,0.5f);
                    gameViewSequence.Pause();
                    AudioManager.Instance.PlaySoundEffect("Shoot/7");
                }});
        }
    }

    public void onReset(){
        successCnt=0;
        // GetComponentInChildren returns missionBg's own Transform, and enumerating a Transform
        // walks its direct children, so every mission slot is hidden.
        foreach(Transform t in missionBg.GetComponentInChildren<Transform>()){
            t.gameObject.SetActive(false);
        }
    }

    public void onClickSucPhoto(RawImage img){
        AudioManager.Instance.PlaySoundEffect("UI/shiny");
        Instance.quanpingsmallParticle.Play();
        for (int i=0;i<3;i++){
            RectTransform p= sucPhotos[i].transform.parent.parent as RectTransform;

            // Cards are compared through each photo's grandparent. The other cards shrink away and
            // are reset to hidden at scale 0.4, while the clicked card records its position, grows
            // to 0.7 at the centre and then shows children 2 and 3.
            if(p!=img.transform.parent.parent){
                 p.DOScale(0,0.5f).OnComplete(()=>{
                    p.gameObject.SetActive(false);
                    p.localScale=Vector3.one*0.4f;
                });
            }else{
                 pPos=p.anchoredPosition;
                p.DOScale(0.7f,0.5f);
                p.DOLocalMove(Vector3.zero,0.5f).OnComplete(()=>{
                    p.GetChild(2).DOScale(1.2f,0.5f);
                    p.GetChild(3).DOScale(1f,0.5f);
                });
            }
            // Clearing successCnt and the slots lets the next round start again at the first slot.
            onReset();

        }
    }

    public void onCloseSucPhoto(RectTransform p){
        p.GetChild(2).DOScale(0,0.5f);
        p.GetChild(3).DOScale(0,0.5f);
        // Putting back pPos and scale 0.4 returns the card to its state before enlarging; only
        // after that does the mask fade out and the retry panel appear.
        p.DOScale(0,0.5f).OnComplete(()=>{
            p.anchoredPosition=pPos;
            p.gameObject.SetActive(false);
            p.localScale=Vector3.one*0.4f;
            sucPhotoMask.DOFade(0,0.5f).OnComplete(()=>{
                sucPhotoMask.gameObject.SetActive(false);
                });
            retryContainer.DOScale(1,0.5f);
            retryShadow.SetActive(true);
        });
    }

    public void onRetry(){
        retryContainer.DOScale(0,0.5f).OnComplete(()=>{
            // Resumes the loop paused after the third shot and reopens the backdrop choice.
            gameViewSequence.Play();
            m_chooseBg.gameObject.SetActive(true);
        AudioManager.Instance.PlaySoundEffect("Shoot/1");
            menuController.YesBtn.gameObject.SetActive(false);
            retryShadow.SetActive(false);
        });
        
    }

    public void onRetryClose(){
        // Saves level progress, then keeps the makeup object through returnMap before the map
        // scene loads.
        showLevelComplete();
        returnMap();
        Loading.Create("MapPage", 0f);
    }

    public void DownLoadImage(RawImage tex) {
        Texture2D texture = tex.texture as Texture2D;
        // Crops a vertically centred band from the texture, keeping its full width. The band's
        // height is 1024 scaled by screen width over 768, so a 1536x2732 screen gives 2048 rows
        // starting at row 342.
        int maxHeight=(int)(1024f*(Screen.width/768f));
        Texture2D t = new Texture2D(texture.width, maxHeight, TextureFormat.RGB24, false);
        int startHeight = (Screen.height - maxHeight) / 2;
        print(startHeight);
        print(maxHeight);
        print(texture.height);
        print(texture.width);
        t.SetPixels(0, 0, texture.width, maxHeight, texture.GetPixels(0,startHeight,texture.width,maxHeight));
        t.Apply();
        byte[] bytes = t.EncodeToPNG();
        // The callback is set before the permission request, so it is in place when the answer
        // arrives. If permission is granted it saves the PNG bytes; a refusal on Android reports
        // failure.
        PluginManager.Instance.OnPermissionAction =
            (bool value, string code) => {
                if (value) {
                    Debug.Log(PluginManager.Instance.sharePlugin.SaveImage("WeddingMakeup", bytes, bytes.Length));
                } else {
                    if (Application.platform == RuntimePlatform.Android) {
                        OnSaveImageFailed();
                    }
                }
            };
        PluginManager.Instance.RequestPermission();
        // The callback holds the encoded bytes, so the cropped texture can be destroyed right
        // away.
        Destroy(t);
    }

    public void onExitDesign(){//把换好的模特数据带回到游戏场景中
         if (isAddData == true) return;
         isAddData = true;
        if(GameDataManager.Instance.Makeup!=null){
             // Moves the makeup object off the armature to this page's parent and marks it to
             // survive the scene load.
             GameDataManager.Instance.Makeup.transform.parent = transform.parent;
              DontDestroyOnLoad(GameDataManager.Instance.Makeup);
        }
    }

    public void onChooseBg(RectTransform tf){
        // The chosen button's name must parse as an integer.
        shoot_bg=int.Parse(tf.name);
        m_chooseBg.SetActive(false);
        AudioManager.Instance.PlaySoundEffect("Shoot/2");
        float tt =10;
        gameViewSequence=DOTween.Sequence();
        // Six 10 s legs, each joining moves with scaling: zoom to 2 while dropping 5 and back,
        // then the same with x at -1.5, then with x at 1.5. Pauses of 0.2 s pad both ends.
        gameViewSequence.AppendInterval(0.2f).Append(gameViewContainer.DOLocalMoveY(-5,tt))
                                        .Join(gameViewContainer.DOScale(2,tt))
                                        .Append(gameViewContainer.DOLocalMoveY(0,tt))
                                        .Join(gameViewContainer.DOScale(1,tt))
                                        .Append(gameViewContainer.DOLocalMoveY(-5,tt))
                                        .Join(gameViewContainer.DOLocalMoveX(-1.5f,tt))
                                        .Join(gameViewContainer.DOScale(2,tt))
                                        .Append(gameViewContainer.DOLocalMoveY(0,tt))
                                        .Join(gameViewContainer.DOLocalMoveX(0,tt))
                                        .Join(gameViewContainer.DOScale(1,tt))
                                        .Append(gameViewContainer.DOLocalMoveY(-5,tt))
                                        .Join(gameViewContainer.DOLocalMoveX(1.5f,tt))
                                        .Join(gameViewContainer.DOScale(2,tt))
                                        .Append(gameViewContainer.DOLocalMoveY(0,tt))
                                        .Join(gameViewContainer.DOLocalMoveX(0,tt))
                                        .Join(gameViewContainer.DOScale(1,tt)).AppendInterval(0.2f);
        m_sptShootBg.sprite=tf.GetComponent<Image>().sprite;
        m_sptShootFont.sprite=tf.GetChild(0).GetComponent<Image>().sprite;
        // Yoyo with -1 loops plays the 60.4 s sequence forward, then backward, without end.
        gameViewSequence.SetLoops(-1,LoopType.Yoyo);
        // Removing the handler before adding it keeps a single subscription when a backdrop is
        // chosen again after a retry.
        menuController.onCameraClickAction-=showSuccessCamera;
        menuController.onCameraClickAction+=showSuccessCamera;
        player.GetComponent<ShootPlayerController>().playAni();
    }

     public override void showLevelComplete(){
        // Raises the unlocked map level to at least 7; the completion count is saved every time.
        if(UnlockManager.instance.GetUnlockMapLevel() < 7){
            sharedData["UnlockedMap"] = 7;
            UnlockManager.instance.SetMapLevel(7);
        }
        UnlockManager.instance.SaveLvCompleteCount();

        print("level complete");
	}

     public override void returnMap() {
        onExitDesign();
    }

   public void onClickCamera(){
        // Loads the three shutter sounds and plays one through PlayRandomSound.
        SetSounds(new string[]{"Shoot/3","Shoot/4","Shoot/5"});
        PlayRandomSound(0,false);
    }
}
