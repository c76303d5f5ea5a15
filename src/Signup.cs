/*
 * Requesting the signup popup shows a new Login dialog.
 */
namespace GifWebcamEffect
{
    public class Signup
    {
        public void PopupSignupDialog()
        {
            Login loginDialog = new Login();
            loginDialog.Show();
        }
    }
}
