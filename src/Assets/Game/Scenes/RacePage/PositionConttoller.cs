/*
 * Scrolls a layer left at speed × 768 units per second (76.8 at speed 0.1) and jumps back to x 0
 * at -768. z is reset to 0.
 */
using UnityEngine;
using UnityEngine.UI;
public class PositionConttoller : MonoBehaviour
{
    public float speed = 0.1f;
    public bool isRoll = true;
    // Update is called once per frame
    void Update()
    {
        if (isRoll)
        {
            float v = transform.localPosition.x - speed * (Time.deltaTime / 1 * 768);
            v = v <= -768 ? 0 : v;
            transform.localPosition = new Vector3(v,transform.localPosition.y,0);
        }
    }



}
