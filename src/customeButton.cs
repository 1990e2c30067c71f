using MaterialSkin.Controls;

namespace TaldeLia
{
    /// <summary>
    /// The dashboard's call-control buttons (answer, hold, transfer, ...); the dashboard sets their
    /// look (Dashboard.12.cs customeBtn).
    /// </summary>
    public class customeButton : MaterialButton
    {
    }
}
