using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using Shapes;

//-----------------------UI控件，按钮控制器-------------------
public class SpaUIController : MonoBehaviour
{


    // Use this for initialization
    void Start()
    {

    }


    /// <summary>
    /// Has no body. Calling it leaves every item and all state unchanged.
    /// </summary>
    public void unlockAllItems()
    {

    }




    // Update is called once per frame
    void Update()
    {


    }

}
