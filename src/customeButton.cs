using MaterialSkin.Controls;

namespace TaldeLia
{
    /// <summary>
    /// The dashboard's call-control buttons (answer, hold, transfer, ...); the dashboard sets their
    /// look (DashBoard.CallButtonsAndUserMenu.cs customeBtn).
    /// </summary>
    public class customeButton : MaterialButton
    {
    }
}
