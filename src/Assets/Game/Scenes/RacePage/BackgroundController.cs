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
            float y = bg.uvRect.x + speed * Time.deltaTime;
            y = y > 0 ? y - 1 : y;
            bg.uvRect = new Rect(y, 0, 1, 1);
        }
    }
}
