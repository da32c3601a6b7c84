/*
 * Turns a left-button press and a release over the same 2D collider into an OnClick message; the
 * pressed object is kept between the two frames and cleared at release.
 */
using UnityEngine;

public class SpriteLayerInputManager : MonoBehaviour
{
    public class TouchEvent
    {
        public GameObject pressObject;
    }

    GameObject m_pressObject;

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Collider2D[] hits = Physics2D.OverlapPointAll(Camera.main.ScreenToWorldPoint(Input.mousePosition));
            m_pressObject = hits.Length > 0 ? hits[0].gameObject : null;
        }
        else if (Input.GetMouseButtonUp(0) && m_pressObject != null)
        {
            GameObject pressObject = m_pressObject;
            m_pressObject = null;
            foreach (Collider2D hit in Physics2D.OverlapPointAll(Camera.main.ScreenToWorldPoint(Input.mousePosition)))
            {
                if (hit.gameObject == pressObject)
                {
                    TouchEvent evt = new TouchEvent();
                    evt.pressObject = pressObject;
                    // SendMessage calls OnClick on components of this manager's own GameObject,
                    // not the pressed one; receivers get that object from evt.pressObject.
                    SendMessage("OnClick", evt);
                    break;
                }
            }
        }
    }
}
