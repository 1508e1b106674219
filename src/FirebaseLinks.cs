/*
 * Connects Firebase Invites to the game. At startup it makes sure Firebase dependencies are
 * available, repairing them once if needed, and then subscribes static handlers to the invite
 * events. A received invite is converted by its invitation id. Its deep link is logged as an
 * analytics event and used to start a level, keyed by the link's last path segment. FakeInviteCall
 * sends a fixed invite through the same handler, so that path runs without Firebase delivering
 * anything.
 */
using Firebase;
using Firebase.Invites;
using UnityEngine;

public class FirebaseLinks : MonoBehaviour
{
    /// <summary>
    /// Holds the last result of CheckDependencies; it starts as a not-available value until Start
    /// runs the check.
    /// </summary>
    private DependencyStatus dependencyStatus = DependencyStatus.UnavailableOther;

    // Start is called before the first frame update
    void Start()
    {
        dependencyStatus = FirebaseApp.CheckDependencies();
        if (dependencyStatus != DependencyStatus.Available)
        {
            // Only one repair is tried: after FixDependenciesAsync finishes, the check is
            // repeated, and InitializeFirebase runs only if it now reports Available; otherwise
            // the status is logged and no invite handlers are registered.
            FirebaseApp.FixDependenciesAsync().ContinueWith(task =>
            {
                dependencyStatus = FirebaseApp.CheckDependencies();
                if (dependencyStatus == DependencyStatus.Available)
                {
                    InitializeFirebase();
                }
                else
                {
                    Debug.LogError(
                      "Could not resolve all Firebase dependencies: " + dependencyStatus);
                }
            });
        }
        else
        {
            InitializeFirebase();
        }
    }

    /// <summary>
    /// Each call adds the handlers again with +=; Start reaches this at most once per component.
    /// </summary>
    void InitializeFirebase()
    {
        // Register invite delegates.
        FirebaseInvites.InviteReceived += OnInviteReceived;
        FirebaseInvites.InviteNotReceived += OnInviteNotReceived;
        FirebaseInvites.ErrorReceived += OnErrorReceived;
    }

    public static void FakeInviteCall()
    {
        // The invitation id here is not empty, so the handler also calls ConvertInvitationAsync;
        // the sender is null because the handlers never read it.
        Firebase.Invites.InviteReceivedEventArgs e = new InviteReceivedEventArgs("none", "http://levels.example/2nb7q29iqlj4cwv?preview", false);
        OnInviteReceived(null, e);
    }

    private static void OnInviteReceived(object sender, Firebase.Invites.InviteReceivedEventArgs e)
    {
        // An empty invitation id means a plain deep link with no invite to convert; the conversion
        // result itself is not inspected, only logged when done.
        if (e.InvitationId != string.Empty)
        {
            Debug.Log("Invite received: Invitation ID: " + e.InvitationId);
            Firebase.Invites.FirebaseInvites.ConvertInvitationAsync(e.InvitationId).ContinueWith(
                (task) => Debug.Log("Registered invite done"));
        }
        if (e.DeepLink.ToString() != string.Empty)
        {
            GoogleAnalyticsV4.instance.LogEvent(new EventHitBuilder().SetEventCategory("Deeplink").SetEventAction("Firebase").SetEventLabel(e.DeepLink.ToString()));

            Debug.Log("Invite received: Deep Link: " + e.DeepLink);
            // The level hash is the final path segment of the deep link, because Uri.Segments
            // excludes the query; a link with path /abc?preview yields abc.
            LevelServer.StartLevelFromHash(e.DeepLink.Segments[e.DeepLink.Segments.Length -1], false);
        }
    }

    private static void OnInviteNotReceived(object sender, System.EventArgs e)
    {
        Debug.Log("No Invite or Deep Link received on start up");
    }

    private static void OnErrorReceived(object sender, InviteErrorReceivedEventArgs e)
    {
        Debug.LogError("Error occurred received the invite: " + e.ErrorMessage);
    }
}
