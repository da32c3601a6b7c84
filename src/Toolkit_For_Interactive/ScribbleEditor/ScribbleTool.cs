/*
 * Lets the player paint onto one RenderTexturePainter in one of two modes. In MouseMove mode,
 * clicking the tool toggles it as the static currentTool and shows a hand image; Update then moves
 * the hand under the held mouse and paints at it. In DragPen mode, OnDragToolBegin makes the tool
 * current and prepares the canvas, OnDragTool paints at the dragged object's screen point, and
 * OnDragToolEnd closes the stroke. Every point also goes to an optional PaintCompleteChecker, and
 * OnCheckComplete fires once when its progress passes completeRate. ResetStatus fades and disposes
 * the painting unless keepStatus is set, then deselects the current tool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class ScribbleTool : BaseTool
{
    /// <summary>
    /// MouseMove paints from Update after a click selects the tool; DragPen paints only from the
    /// drag callbacks.
    /// </summary>
    public enum ScribbleMode
    {
        MouseMove = 0,
        DragPen = 1,
    }

    [Space]
    [Header("Scribble Tool")]
    public ScribbleMode scribbleMode;

    /// <summary>
    /// A single canvas, initialized lazily on selection or at the start of a drag.
    /// </summary>
    public RenderTexturePainter painterCanvas;

    public Image hand;

    public Texture2D penTex;

    /// <summary>
    /// Select up priority
    /// </summary>
    public Texture2D sourceTex;
    public string sourceTexPath;

    [Header("Complete Checker")]
    public PaintCompleteChecker check;
    public UnityEvent OnCheckComplete;

    public float penScale = 1f;
    /// <summary>
    /// Compared with a strict greater-than: with 0.9, a progress of 0.9 does not fire the event,
    /// but 0.91 does.
    /// </summary>
    public float completeRate = 0.9f;

    /// <summary>
    /// Makes OnCheckComplete fire once. It is cleared only by ResetStatus when keepStatus is false.
    /// </summary>
    bool m_SendComplete;

    /// <summary>
    /// Resting hand position, captured at Start and restored on each selection.
    /// </summary>
    Vector3 m_cacheHandPos;

    /// <summary>
    /// Becomes true after the held mouse moves more than 10 pixels from m_mousePressPos; painting
    /// waits for it.
    /// </summary>
    bool m_isMouseMoved;
    Vector3 m_mousePressPos;
    /// <summary>
    /// Kept so a new ResetStatus can stop an unfinished fade first.
    /// </summary>
    Coroutine m_fadeCoroutine;

    protected override void Start()
    {
        base.Start();
        if (scribbleMode == ScribbleMode.MouseMove)
        {
            // Cached only in MouseMove mode, the mode that positions the hand.
            m_cacheHandPos = hand.transform.localPosition;
        }
    }

    protected override void OnClickTool()
    {
        base.OnClickTool();

        // DragPen tools ignore clicks; they become current in OnDragToolBegin.
        if (scribbleMode == ScribbleMode.DragPen)
        {
            return;
        }

        if (currentTool != null)
        {
            // If another ScribbleTool is current, its animation is reset before this tool takes
            // over.
            if(currentTool is ScribbleTool)
            {
                currentTool.ResetAnim();
            }
        }
        // Acts as a toggle: a click on the current tool deselects it.
        if (this != currentTool)
        {
            PlayRotateAnim();
            currentTool = this;

            // sourceTex is used before sourceTexPath; with neither, the canvas keeps its current
            // source texture.
            if (sourceTex)
                painterCanvas.sourceTexture = sourceTex;
            else if (!string.IsNullOrEmpty(sourceTexPath))
                painterCanvas.sourceTexture = BasePageManager.loadedTexture2D[sourceTexPath];

            // Settings applied before Init take effect in the first initialization. They are
            // reapplied afterwards so an already initialized canvas uses this tool's scale and
            // pen.
            if (!painterCanvas.isInited)
            {
                painterCanvas.brushScale = penScale;
                painterCanvas.penTex = penTex != null ? penTex : painterCanvas.penTex;
                painterCanvas.Init();
            }

            painterCanvas.brushScale = penScale;
            painterCanvas.penTex = penTex != null ? penTex : painterCanvas.penTex;
            painterCanvas.isErase = false;

            hand.gameObject.SetActive(true);
            // Putting the hand last draws it on top and meets the last-sibling condition that
            // Update checks before painting.
            hand.transform.SetAsLastSibling();
            // Kills a pending fade-out, so its completion callback cannot hide the hand that is
            // being shown again.
            hand.DOKill();
            hand.transform.localPosition = m_cacheHandPos;
            hand.color = new Color(1, 1, 1, 0);
            hand.DOFade(1f, 0.5f);
        }
        else
        {
            currentTool = null;

            if (hand)
            {
                hand.DOKill();
                // Hides the hand only when the 0.5-second fade completes.
                hand.DOFade(0, 0.5f).OnComplete(() =>
                {
                    hand.gameObject.SetActive(false);
                });
            }
        }

    }

    /// <summary>
    /// Deselects the current tool only when it is a ScribbleTool, whichever instance that is; any
    /// other tool type stays current.
    /// </summary>
    public static void DisableCurrentScribbleTool()
    {
        if (currentTool != null)
        {
            if (currentTool is ScribbleTool)
            {
                var tool = currentTool as ScribbleTool;
                // Only MouseMove tools played the rotate animation on selection.
                if(tool.scribbleMode == ScribbleMode.MouseMove)
                    tool.ResetAnim();

                if (tool.hand)
                {
                    tool.hand.DOKill();
                    tool.hand.DOFade(0, 0.5f).OnComplete(() =>
                    {
                        tool.hand.gameObject.SetActive(false);
                    });
                }
                currentTool = null;
            }
        }
    }

    /// <summary>
    /// If the canvas was initialized, alpha goes 1.0, 0.98, …, 0.02 across 50 frames (i = 0 to 98
    /// in steps of 2), then the canvas is disposed. An uninitialized canvas is left alone.
    /// </summary>
    protected IEnumerator FadeOutPaintCanvas()
    {
        if (painterCanvas.isInited)
        {
            for (int i = 0; i < 100; i += 2)
            {
                painterCanvas.canvasAlpha = 1 - i * 0.01f;
                yield return new WaitForEndOfFrame();
            }

            painterCanvas.Dispose();
        }
    }

    public override void ResetStatus()
    {
        // keepStatus preserves the drawing and the completion flag; deselection below still
        // happens.
        if (!keepStatus)
        {
            // Stops an earlier fade so two fades cannot run on the same canvas.
            if (m_fadeCoroutine != null)
                StopCoroutine(m_fadeCoroutine);
            m_fadeCoroutine = StartCoroutine(FadeOutPaintCanvas());

            m_SendComplete = false;
        }
        DisableCurrentScribbleTool();
    }

    public override void InitStatus() 
    {
    }

    protected override void OnDragToolBegin(UGUIDrag drag, PointerEventData eventData)
    {
        base.OnDragToolBegin(drag, eventData);
        if (scribbleMode == ScribbleMode.DragPen)
        {
            // Becomes current without the click toggle or the hand fade.
            currentTool = this;
            if (sourceTex)
                painterCanvas.sourceTexture = sourceTex;
            else if (!string.IsNullOrEmpty(sourceTexPath))
                painterCanvas.sourceTexture = BasePageManager.loadedTexture2D[sourceTexPath];
            if (!painterCanvas.isInited)
            {
                painterCanvas.brushScale = penScale;
                painterCanvas.penTex = penTex != null ? penTex : painterCanvas.penTex;
                painterCanvas.Init();
            }

            painterCanvas.brushScale = penScale;
            // A null penTex keeps the canvas's existing pen.
            if (penTex)
            {
                painterCanvas.penTex = penTex;
            }
            painterCanvas.isErase = false;
        }
    }

    protected override void OnDragTool(UGUIDrag drag, PointerEventData eventData)
    {
        base.OnDragTool(drag, eventData);
        if (scribbleMode == ScribbleMode.DragPen && m_drag)
        {
            // Uses triggerPos when present, otherwise the drag target, projected to screen space
            // by the main camera.
            var targetTrans = m_drag.triggerPos != null ? m_drag.triggerPos : m_drag.dragTarget;
            var eventPos = Camera.main.WorldToScreenPoint(targetTrans.position);
            painterCanvas.Drawing(eventPos);

            if (check)
            {
                check.Drawing(eventPos, null, false);

                if (!m_SendComplete)
                {
                    // Checked after the current point is added, so the point that pushes progress
                    // past completeRate fires the event.
                    if (check.Progress > completeRate)
                    {
                        m_SendComplete = true;
                        OnCheckComplete.Invoke();
                    }
                }
            }
        }
    }

    protected override void OnDragToolEnd(UGUIDrag drag, PointerEventData eventData)
    {
        base.OnDragToolEnd(drag, eventData);
        if (scribbleMode == ScribbleMode.DragPen)
        {
            painterCanvas.EndDraw();
            m_OnToolEnd.Invoke();

            if (check)
            {
                check.EndDraw();
            }
        }
    }

    /// <summary>
    /// Drives MouseMove painting each frame, only while this tool is currentTool.
    /// </summary>
    void Update()
    {
        if (scribbleMode == ScribbleMode.DragPen)
            return;

        if (currentTool == this)
        {
            // The press always fires m_OnToolStart and the start sound, even if the mouse then
            // never moves enough to draw.
            if (Input.GetMouseButtonDown(0))
            {
                // A press during a stroke still marked as moving keeps the old press position.
                if (!m_isMouseMoved)
                {
                    m_mousePressPos = Input.mousePosition;
                }
                m_OnToolStart.Invoke();

                if (startDragSound)
                {
                    AudioManager.Instance.PlaySoundEffect(startDragSound);
                }
                else if (!string.IsNullOrEmpty(startDragSoundPath))
                {
                    AudioManager.Instance.PlaySoundEffect(startDragSoundPath);
                }
            }

            if (Input.GetMouseButton(0))
            {
                // Movement must exceed 10 pixels. For example, (200,200) to (206,208) is exactly
                // 10, which does not start the stroke, while (207,208) is about 10.6, which does.
                if (!m_isMouseMoved && Vector3.Distance(Input.mousePosition, m_mousePressPos) > 10f)
                {
                    m_isMouseMoved = true;

                    if (dragingToolSound)
                    {
                        // The id lets the release stop this looping sound.
                        m_dragingToolSoundId = AudioManager.Instance.PlayMusic(dragingToolSound, 1f, true, false);
                    }
                    else if (!string.IsNullOrEmpty(dragingToolSoundPath))
                    {
                        m_dragingToolSoundId = AudioManager.Instance.PlayMusic(dragingToolSoundPath, 1f, true, false);
                    }
                }

                if (m_isMouseMoved)
                {
                    Vector2 localPoint; //這個是關鍵的二維向量，用來存儲轉換後的坐標  
                    // Converts the mouse into the hand's parent rect so the hand sits under the
                    // cursor.
                    if (hand && RectTransformUtility.ScreenPointToLocalPointInRectangle(hand.transform.parent as RectTransform, Input.mousePosition, Camera.main, out localPoint))//轉化屏幕坐標  
                    {
                        // Painting pauses while any sibling is above the hand.
                        if(hand.transform.GetSiblingIndex() == hand.transform.parent.childCount - 1)
                        {
                            hand.rectTransform.anchoredPosition = localPoint;
                            
                            // Paints where the hand ends up, projected back to screen space.
                            var eventPos = Camera.main.WorldToScreenPoint(hand.transform.position);
                            painterCanvas.Drawing(eventPos);

                            if (check)
                            {
                                check.Drawing(eventPos, null, false);

                                if (!m_SendComplete)
                                {
                                    if (check.Progress > completeRate)
                                    {
                                        m_SendComplete = true;
                                        OnCheckComplete.Invoke();
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Reached when there is no hand or the mapping fails; paints directly at
                        // the mouse position.
                        painterCanvas.Drawing(Input.mousePosition);

                        if (check)
                        {
                            check.Drawing(Input.mousePosition, null, false);

                            if (!m_SendComplete)
                            {
                                if (check.Progress > completeRate)
                                {
                                    m_SendComplete = true;
                                    OnCheckComplete.Invoke();
                                }
                            }
                        }
                    }
                }
            }

            if (Input.GetMouseButtonUp(0))
            {
                // A click that never crossed the threshold gets no end sound, no EndDraw and no
                // m_OnToolEnd.
                if (m_isMouseMoved)
                {
                    if (endDragSound)
                    {
                        AudioManager.Instance.PlaySoundEffect(endDragSound);
                    }
                    else if (!string.IsNullOrEmpty(endDragSoundPath))
                    {
                        AudioManager.Instance.PlaySoundEffect(endDragSoundPath);
                    }
                    if (!string.IsNullOrEmpty(m_dragingToolSoundId))
                    {
                        AudioManager.Instance.StopMusicByGUID(m_dragingToolSoundId);
                        m_dragingToolSoundId = null;
                    }

                    // Reset so the next press records a fresh press position.
                    m_isMouseMoved = false;
                    painterCanvas.EndDraw();
                    if (check)
                    {
                        check.EndDraw();
                    }

                    m_OnToolEnd.Invoke();
                }
            }
        }
    }
}
