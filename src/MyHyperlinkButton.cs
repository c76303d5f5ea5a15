/*
 * Exposes the protected OnClick so code can click the link.
 */
using System.Windows.Controls;

namespace GifWebcamEffect
{
    public class MyHyperlinkButton : HyperlinkButton
    {
        public void ClickMe()
        {
            base.OnClick();
        }
    }
}
