/*
 * Handles the shared navigation buttons. Home and role load their pages through Loading, and store
 * opens IapPopUp. The map button asks for confirmation and loads MapPage only on YES.
 */
using System;
using UnityEngine;

public class CommUIButtonController : MonoBehaviour
{
    private void Start()
    {
    }

    public void OnClickHomeButton()
    {
        Loading.Create("HomePage", 1);
    }

    public void OnClickMapButton()
    {
        var confirm = ConfirmPopUpController.CreateAlert();
        confirm.Show(string.Empty, delegate (Boolean flag)
        {
            if (flag)
            {
                Loading.Create("MapPage", 0);
            }
        });
    }

    public void OnClickRoleButton()
    {
        Loading.Create("RolePage", 1);
    }

    public void OnClickStore()
    {
        BasePopUp.Show<IapPopUp>("IapPopUp");
    }
}
