/*
 * Shows a progress value as an Image fill tweened to the new value. Each time the value is set
 * after the highlight has finished its sweep, the highlight crosses the bar once more.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ProgressBar : MonoBehaviour
{

    public RectTransform bar;
    public RectTransform lights;

    public RectTransform probar;

    const float Light_POS = 270;
    const float BAR_POS = 335;
    const float MIN_Pro = 30f;
    const float MAX_pro = 367f;

    /// <summary>
    /// 百分比
    /// </summary>
    float m_Progress;

    /// <summary>
    /// 进度条
    /// </summary>
    public float progress
    {
        // Returns the stored value, clamped to 0..1.
        get
        {
            return m_Progress;
        }

        set
        {
            m_Progress = value;
            m_Progress = Mathf.Clamp01(m_Progress);

            // Restarts the highlight only once it has reached the right end (x of at least 269).
            // Repeated sets during a sweep do not restart it: it jumps to x -270 and, after a 1 s
            // delay, moves to 270 over 0.5 s.
            if (lights.anchoredPosition.x >= Light_POS - 1)
            {
                lights.DOKill();
                lights.anchoredPosition = new Vector2(-Light_POS,lights.anchoredPosition.y);
                lights.DOAnchorPosX(Light_POS, 0.5f).SetDelay(1);
            }


            // Kills the running fill tween, so quick successive sets do not fight over fillAmount.
            probar.GetComponent<Image>().DOKill();

            probar.GetComponent<Image>().DOFillAmount(value, 0.1f);


        }
    }


}
