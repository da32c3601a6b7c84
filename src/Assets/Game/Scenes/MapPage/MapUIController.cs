/*
 * Sets up the map's overlay UI: the tutorial mask and progress lights while fewer than eight
 * levels are unlocked, then the drop-in of the home and store buttons. showUI waits a second,
 * moves the buttons into place and then tells MapPageManager that everything is shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
public class MapUIController : MonoBehaviour
{
    public RectTransform btnHome;
    public RectTransform btnStore;
    public GameObject teachMask;
    public Transform[] teachLights;

    public MapLayer mapLayerContainer;

    public void Init()
    {
        int lv = UnlockManager.instance.GetUnlockMapLevel();
        print(lv);
        // Lights before level lv are shown, and the light for lv shrinks from 10x to 2x and then
        // reveals its first child. With lv 3, lights 0 and 1 are shown and light 2 is animated.
        if(lv < 8)
        {
            teachMask.gameObject.SetActive(true);

            for (int i = 0; i < 7; i++)
            {
                Transform tf = teachLights[i];
                if(i+1 < lv)
                {
                    tf.gameObject.SetActive(true);
                } else if( i + 1== lv)
                {
                    tf.gameObject.SetActive(true);
                    tf.localScale = new Vector3(10f, 10f, 10f);
                    tf.DOScale(2f, 1f).OnComplete(()=>
                    {
                        tf.GetChild(0).gameObject.SetActive(true);
                    });
                } 
            }
        }
        
    }

    public IEnumerator showUI()
    {
        yield return new WaitForSeconds(1.0f);

        showMenu();
        MapPageManager.Instance.showAllComplete();
    }

    void showMenu()
    {
        AudioManager.Instance.PlaySoundEffect("UI/RopeSwing");
        showBtn(btnHome, true, -70);
    
        showBtn(btnStore, true, -70);
    }

    /// <summary>
    /// isH moves the button to anchored y = pos; otherwise it moves to x = pos.
    /// </summary>
    void showBtn(RectTransform btn,bool isH,float pos)
    {
        btn.gameObject.SetActive(true);
        if(isH)
        {
            btn.DOAnchorPosY(pos, 0.5f).SetEase(Ease.InOutBack);
        } else
        {
            btn.DOAnchorPosX(pos, 0.5f).SetEase(Ease.InOutBack);
        }
        
    }
}
