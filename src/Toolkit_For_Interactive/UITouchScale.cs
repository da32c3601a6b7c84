using UnityEngine;

public class UITouchScale : MonoBehaviour
{
}
