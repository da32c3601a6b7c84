/*
 * A practice button that picks a random move index, loads the matching sprite and falls to y -1024
 * over 4 s. If it lands untapped, it plays the miss sound, lets RacePageManager add another button
 * and destroys itself. A tap passes the index to playAnimationByIndex, whose callback counts the
 * success, and destroys the button at once.
 */
using UnityEngine;
using UnityEngine.UI;
using WFrame;
using DG.Tweening;
using UnityEngine.Events;

public class PracticeButtonController : MonoBehaviour
{

    int _index;
    void Start()
    {
        // Random.Range with int arguments excludes the upper bound, so idx is 1 to 5.
        int idx = Random.Range(1, 6);
        _index = idx;

        StartCoroutine(AssetKit.LoadSpriteAsync(string.Format("Assets/Game/Scenes/RacePage/PracticeBtn/{0}.png", idx), delegate (Sprite spt) {
            GetComponent<Image>().sprite = spt;
        }));

        RectTransform tf = transform as RectTransform;
        tf.DOAnchorPosY(-1024, 4).SetEase(Ease.Linear).OnComplete(delegate () {

            RacePageManager.Instance.setCanAddPBtn(true);
            AudioManager.Instance.PlaySoundEffect("ingame/miss");
            Destroy(this.gameObject);
        });

    }
    // Update is called once per frame
    void Update()
    {

    }

    public void onClick()
    {
       
        GamePageManager.gamePageInstance.SetSounds(new string[] { "Practice/skating_practice1", "Practice/skating_practice1" });
        GamePageManager.gamePageInstance.PlayRandomSound(0, true);

        RacePageManager.Instance.playAnimationByIndex(_index, delegate () {
            RacePageManager.Instance.AddCnt();
            RacePageManager.Instance.setCanAddPBtn(true);

        });
       

        Destroy(gameObject);
    }
}
