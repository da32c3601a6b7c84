/*
 * Scrolls a RawImage background by shifting its UV offset each frame. It also pushes its speed and
 * roll flag to every PositionConttoller layer, so this one speed value drives all of them.
 */
using UnityEngine;
using UnityEngine.UI;

public class BackgroundController : MonoBehaviour
{
    RawImage bg;
    public PositionConttoller[] posControllers;
    public float speed = 0.1f;
    public bool isRoll = true;
    // Start is called before the first frame update
    void Start()
    {
        bg = GetComponent<RawImage>();
    }

    // Update is called once per frame
    void Update()
    {
        if (posControllers != null)
        {
            foreach (PositionConttoller c in posControllers)
            {
                c.speed = speed;
                c.isRoll = isRoll;
            }
        }

        if (isRoll)
        {
            float x = bg.uvRect.x + speed * Time.deltaTime;
            // Keeps the offset within (-1, 0]: at speed 0.1 with a 0.016 s frame, 0 becomes 0.0016
            // and wraps to -0.9984.
            x = x > 0 ? x - 1 : x;
            bg.uvRect = new Rect(x, 0, 1, 1);
        }
    }
}
