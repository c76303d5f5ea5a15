/*
 * Holds the English interface texts: frame-rate names, orientation names, the six-picture limit,
 * and the messages and titles for login, signup and gallery upload. They are public fields rather
 * than constants, so code holding an instance can replace any of them at run time; each new
 * instance starts from these same texts.
 */
namespace GifWebcamEffect
{
    public class ResourcesStrings
    {
        public string strFrameRateSlow = "Slow";
        public string strFrameRateNormal = "Normal";
        public string strFrameRateFast = "Fast";
        public string strHorizontal = "Horizontal";
        public string strVertical = "Vertical";
        public string strSeeSixSide = "All six sides";
        public string strOnlyShowSixPicture = "Only six pictures can be taken. Delete one to take another.";
        public string strLoginTips = "Please log in to save your GIF.";
        public string strLoginTitle = "Log in";
        public string strSignupTitle = "Sign up";
        public string strLoginFailed2 = "Login failed. Check your user name and password.";
        public string strEnterUserName = "Please enter your user name.";
        public string strEnterPassword = "Please enter your password.";
        public string strSignupEmail = "Please enter your email address.";
        public string strSignupEmailValid = "Please enter a valid email address.";
        public string strSignupSuccess = "You have signed up. Welcome!";
        public string strSignupUserError = "This user name is already taken.";
        public string strSignupEmailError = "This email address is already signed up.";
        public string strUploadTitle = "Upload to the gallery";
    }
}
