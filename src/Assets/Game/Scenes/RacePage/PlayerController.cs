/*
 * Chains the skater's Armature animations. onCallback receives the name of a finished clip, picks
 * the next one and sets the background scroll speed. playAnimationByIndex starts a move, and
 * m_callback fires when the move reaches its closing clip.
 */
using UnityEngine;
using WFrame;
using DG.Tweening;
using Bones2D;
using UnityEngine.Events;

public class PlayerController : MonoBehaviour
{
    public Armature player;
    public UnityEvent m_callback = new UnityEvent();
    /// <summary>
    /// Pending move index, or -1 when none is pending.
    /// </summary>
    int aniIndex = -1;
    // Start is called before the first frame update
    void Start()
    {
        if (GameDataManager.Instance.isPractice)
        {
            movePlayer();
        }

    }

    public void movePlayer()
    {
        player = GetComponent<Armature>();
        // In practice mode the skater waits 3 s and then slides to local x 0 over 3 s, while
        // moveModel starts the skating clip at that moment.
        transform.DOLocalMoveX(0.0f, 3f).SetDelay(3f);
        Invoke("moveModel", 3.0f);
    }

    void moveModel()
    {
        player.animator.Play("dakuabu", 0, 0);
    }


    public void stop()
    {
        player.animator.Play("zhan", 0, 0);

    }
    public void onCallback(string aniName)
    {
        if (aniName == "1" || aniName == "2" || aniName == "3" || aniName == "4")
        {
            player.animator.Play("dakuangu-zhan", 0, 0);
            m_callback.Invoke();
            RacePageManager.Instance.bgController.speed = 0.3f;

        }

        if (aniName == "zhan-dakabu")
        {
            player.animator.Play("dakuabu", 0, 0);
            RacePageManager.Instance.bgController.speed = 0.5f;
        }

        // For index 2, zhan-dakabu leads here; clip 2 plays and aniIndex resets. When clip 2 ends,
        // dakuangu-zhan plays and m_callback fires, and then zhan sets the background speed to
        // 0.1. Index 5 replays dakuabu, which then takes the -1 branch.
        if (aniName == "dakuabu")
        {
            if(aniIndex == -1)
            {
                player.animator.Play("dakuangu-zhan", 0, 0);
                m_callback.Invoke();
                RacePageManager.Instance.bgController.speed = 0.3f;
            } else
            {
                string animName = string.Empty;
                if(aniIndex == 5)
                {
                    animName = "dakuabu";

                }
                else
                {
                    animName = aniIndex.ToString();

                }
                player.animator.Play(animName, 0, 0);
                aniIndex = -1;
            }

            
        }
     

        if (aniName == "dakuangu-zhan")
        {
            player.animator.Play("zhan", 0, 0);
            RacePageManager.Instance.bgController.speed = 0.1f;
        }

        if (aniName == "zhan")
        {
            RacePageManager.Instance.bgController.speed = 0.1f;
        }

        if (aniName == "end")
        {
            RacePageManager.Instance.showRank();
        }
    }


    public void playAnimationByIndex(int idx)
    {
        aniIndex = idx;
        player.animator.Play("zhan-dakabu", 0, 0);
        RacePageManager.Instance.bgController.speed = 0.3f;
    }
}
