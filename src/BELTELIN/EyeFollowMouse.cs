/*
 * While the left mouse button is held, the object drifts toward the pointer inside a radiusX by
 * radiusY box around its starting local position. On release it eases back to that start.
 */
using UnityEngine;

public class EyeFollowMouse : MonoBehaviour
{
    Vector3 m_Pos = Vector3.zero;
    float m_MinX = 0;
    float m_MinY = 0;
    float m_MaxX = 0;
    float m_MaxY = 0;

    public float radiusX = 1.0f, radiusY = 1.0f, followDamp = 2.0f, backDamp = 10.0f;

    void Start()
    {
        m_Pos = transform.localPosition;

        m_MaxX = m_Pos.x + radiusX;
        m_MaxY = m_Pos.y + radiusY;
        m_MinX = m_Pos.x - radiusX;
        m_MinY = m_Pos.y - radiusY;
    }

    void Update ()
    {
        if (Input.GetMouseButton(0))
        {
            // The target is one unit past the current position toward the pointer, clamped to the
            // box. A Lerp factor of 2*deltaTime closes about 3% of the gap per frame at 60 fps.
            var v3 = Camera.main.ScreenToWorldPoint(Input.mousePosition) - transform.position;
            v3 = v3.normalized;
            var tar = transform.localPosition + v3;
            tar.x = Mathf.Clamp(tar.x, m_MinX, m_MaxX);
            tar.y = Mathf.Clamp(tar.y, m_MinY, m_MaxY);
            tar.z = transform.localPosition.z;
            transform.localPosition = Vector3.Lerp(transform.localPosition, tar, followDamp * Time.deltaTime);
        }
        else
        {
             transform.localPosition = Vector3.Lerp(transform.localPosition, m_Pos, backDamp * Time.deltaTime);
        }
    }
}
