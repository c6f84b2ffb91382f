// Stand-in of the Facebook SDK's AccessToken and the social plug-in's SPFacebook: init and login
// succeed (as the user GAME_FB_USER names, granting the permissions asked for), posting succeeds
// when logged in and is kept in memory. Results come through the events on the next frame. As
// the SDK does, the session is kept on the device (in PlayerPrefs here) and restored by Init.
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using UnityEngine;

namespace Facebook.Unity
{
    public class AccessToken
    {
        internal AccessToken(string userId, IEnumerable<string> permissions)
        {
            UserId = userId;
            Permissions = permissions.ToArray();
            TokenString = Guid.NewGuid().ToString("N");
        }

        public static AccessToken CurrentAccessToken { get; internal set; }

        public IEnumerable<string> Permissions { get; private set; }
        public string UserId { get; private set; }
        public string TokenString { get; private set; }
    }
}

public class FB_Result
{
    internal FB_Result(bool succeeded) { IsSucceeded = succeeded; }

    public bool IsSucceeded { get; private set; }
}

public class FB_LoginResult : FB_Result { internal FB_LoginResult(bool succeeded) : base(succeeded) { } }

public class FB_PostResult : FB_Result { internal FB_PostResult(bool succeeded) : base(succeeded) { } }

public class SPFacebook
{
    /// <summary>User id of the login when GAME_FB_USER is not set.</summary>
    public const string DefaultUserId = "100000000000001";
    private const string SessionKey = "facebook_session";

    private static SPFacebook instance;
    private readonly List<(string caption, Texture2D image)> posts = new List<(string, Texture2D)>();

    public static event Action OnInitCompleteAction;
    public static event Action<FB_LoginResult> OnAuthCompleteAction;
    public static event Action<FB_PostResult> OnPostingCompleteAction;

    static SPFacebook()
    {
        Host.OnReset += () =>
        {
            instance = null;
            AccessToken.CurrentAccessToken = null;
            OnInitCompleteAction = null;
            OnAuthCompleteAction = null;
            OnPostingCompleteAction = null;
        };
    }

    public static SPFacebook Instance { get { return instance ?? (instance = new SPFacebook()); } }

    public bool IsInited { get; private set; }

    public bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

    /// <summary>What was posted, for tests and the host to see.</summary>
    public IReadOnlyList<(string caption, Texture2D image)> Posts { get { return posts; } }

    public void Init()
    {
        Host.Schedule(0, () =>
        {
            string[] session = PlayerPrefs.GetString(SessionKey).Split('|');
            if (session.Length == 2) AccessToken.CurrentAccessToken = new AccessToken(session[0], session[1].Split(','));
            IsInited = true;
            OnInitCompleteAction?.Invoke();
        });
    }

    public void Login(params string[] permissions)
    {
        Host.Schedule(0, () =>
        {
            if (IsInited)
            {
                string user = Environment.GetEnvironmentVariable("GAME_FB_USER");
                if (string.IsNullOrEmpty(user)) user = DefaultUserId;
                var granted = new List<string> { "public_profile" };
                if (AccessToken.CurrentAccessToken != null && AccessToken.CurrentAccessToken.UserId == user)
                    granted.AddRange(AccessToken.CurrentAccessToken.Permissions);
                granted.AddRange(permissions ?? new string[0]);
                AccessToken.CurrentAccessToken = new AccessToken(user, granted.Distinct());
                PlayerPrefs.SetString(SessionKey, user + "|" + string.Join(",", AccessToken.CurrentAccessToken.Permissions));
                Debug.Log("Facebook: logged in as " + user + " with " + string.Join(",", AccessToken.CurrentAccessToken.Permissions));
            }
            OnAuthCompleteAction?.Invoke(new FB_LoginResult(IsInited));
        });
    }

    public void PostImage(string caption, Texture2D image)
    {
        Host.Schedule(0, () =>
        {
            bool ok = IsLoggedIn && image != null;
            if (ok) posts.Add((caption, image));
            OnPostingCompleteAction?.Invoke(new FB_PostResult(ok));
        });
    }
}
