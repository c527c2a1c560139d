using UnityEngine;

public class SendMail : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        
    }

    public void EmailUs()
    {
        string email = "beta@petgame.example";
        // The subject gets the same escaping as the body, so its spaces survive on iOS.
        string subject = MyEscapeURL("TalroTix: Feedback, Suggestions & Bugs");

        // Read pixer to populate email body for bug reports
        string pixer = "Not logged in";
        // Read the profile only when a user id is set; otherwise the body says "Not logged in".
        if (!string.IsNullOrEmpty(DBUserMgr.Instance.SelfUserId))
        {
            pixer = DBUserMgr.Instance.SelfUserProfile.Username;
        }

        // Build the email body \n for a new line, ' ' can cause problems on IOS
        string body = MyEscapeURL("Enter your message here" + "\n\n\n\n________\n\nPlease Do Not Modify This\n\nPixer: " + pixer + "\n\nBuild: " + Application.version + "\n\nModel: " + SystemInfo.deviceModel + "\n\nOS: " + SystemInfo.operatingSystem + "\n\n________");

        // Open the URL
        Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);
    }

    //This function is used instead of WWW.EscapedURL() because the normal version encodes spaces as "+" which doesn't work on IOS devices. This version encodes the spaces as "%20"
    private string MyEscapeURL(string url)
    {
        // EscapeURL turns a literal plus into %2B first, so this Replace only rewrites the spaces
        // it encoded as plus.
        return WWW.EscapeURL(url).Replace("+", "%20");
    }
}
