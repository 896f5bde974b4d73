/*
 * Builds profile addresses from the static names, which callers set first, and opens them with
 * Application.OpenURL; with the flag set, the Facebook address is wrapped in a fb URI for the
 * Facebook app.
 */
using UnityEngine;

/// <summary>
/// Opens the game's profiles on social networks.
/// </summary>
public static class SocialNetworksUtils {
    public static string facebookName;
    public static string facebookPageId;
    public static string twitterName;
    public static bool facebookUseKatanaFacewebModalUriScheme;

    public static void OpenFacebook() {
        string url = "https://www.facebook.com/" + facebookName;
        if (facebookUseKatanaFacewebModalUriScheme) {
            url = "fb://facewebmodal/f?href=" + url;
        }
        Application.OpenURL(url);
    }

    public static void OpenTwitter() {
        Application.OpenURL("https://twitter.com/" + twitterName);
    }
}
