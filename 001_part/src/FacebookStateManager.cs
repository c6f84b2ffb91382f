/*
 * Tracks whether the Facebook session grants read access and publish access, and offers
 * callback-based login that climbs the chain: init, then read login, then publish login. Init runs
 * on Awake and, when it completes, sets both flags from any existing session and the current
 * token's permissions. Each step subscribes a one-shot handler to an SPFacebook completion event,
 * removes it inside the handler, and passes the resulting flag to the caller's callback. The sync
 * interface methods call the read-level login and read the user id and token string from the
 * current token.
 */
using System;
using System.Linq;
using Facebook.Unity;

public class FacebookStateManager : Singleton<FacebookStateManager>, ISyncStateManager
{
	private void Awake()
    {
        Init();
	}

    /// <summary>
    /// Publish access exists only when this string appears in the current token's permission list.
    /// </summary>
    private const string PublishPermission = "publish_actions";    

    public bool IsLoggedInForPublish
    {
        get;
        private set;
    }

    public bool IsLoggedInForRead
    {
        get;
        private set;
    }

    #region Public functions

    /// <summary>
    /// Returns true at once when publish access already exists. With only read login, it requests
    /// the publish permission. Otherwise it performs read login first and, on success, calls itself
    /// again, so the second pass takes the read-logged-in branch.
    /// </summary>
    public void LoginForPublish(Action<bool> resultCallback)
    {
        if (IsLoggedInForPublish)
        {
            if (resultCallback != null)
                resultCallback(true);

            return;
        }

        if (IsLoggedInForRead)
        {
            // The handler is declared null first so the lambda can refer to itself and unsubscribe
            // after one completion; later auth events then do not reach this caller.
            Action<FB_LoginResult> fbLoginWriteResult = null;
            fbLoginWriteResult = (result) =>
            {
                SPFacebook.OnAuthCompleteAction -= fbLoginWriteResult;
                // Success is read from the token's permissions rather than from the result, so a
                // login that declines the publish permission yields false.
                IsLoggedInForPublish = AccessToken.CurrentAccessToken != null && AccessToken.CurrentAccessToken.Permissions.Contains(PublishPermission);

                if (resultCallback != null)
                    resultCallback(IsLoggedInForPublish);
            };
            SPFacebook.OnAuthCompleteAction += fbLoginWriteResult;
            
            SPFacebook.Instance.Login(new string[] { PublishPermission });
        }
        else
        {
            LoginForRead((result) =>
            {
                if (result)
                    LoginForPublish(resultCallback);
                else if (resultCallback != null)
                    resultCallback(false);
            });
        }       
    }

    public void LoginForRead(Action<bool> resultCallback)
    {
        if (IsLoggedInForRead)
        {
            if (resultCallback != null)
                resultCallback(true);

            return;
        }

        // While the plugin is not initialized, Init runs first and this method is retried on
        // success; a failed init reports false.
        if (SPFacebook.Instance.IsInited)
        {
            Action<FB_LoginResult> fbLoginReadResult = null;
            fbLoginReadResult = (result) =>
            {
                SPFacebook.OnAuthCompleteAction -= fbLoginReadResult;
                IsLoggedInForRead = SPFacebook.Instance.IsLoggedIn;

                if (resultCallback != null)
                    resultCallback(IsLoggedInForRead);
            };
            SPFacebook.OnAuthCompleteAction += fbLoginReadResult;

            SPFacebook.Instance.Login();
        }
        else
        {
            Init((result) =>
            {
                if (result)
                    LoginForRead(resultCallback);
                else if (resultCallback != null)
                    resultCallback(false);
            });
        }
    }

    #endregion
    

    #region Private functions

    private void Init(Action<bool> resultCallback = null)
    {
        Action fbInitResult = null;
        fbInitResult = () =>
        {
            SPFacebook.OnInitCompleteAction -= fbInitResult;

            if (SPFacebook.Instance.IsLoggedIn)
            {
                IsLoggedInForRead = true;

                if (AccessToken.CurrentAccessToken != null)
                    IsLoggedInForPublish = AccessToken.CurrentAccessToken.Permissions.Contains(PublishPermission);
            }

            if (resultCallback != null)
                resultCallback(SPFacebook.Instance.IsInited);
        };
        SPFacebook.OnInitCompleteAction += fbInitResult;

        SPFacebook.Instance.Init();
    }

    #endregion

    #region ISyncStateManager implementation

    public bool IsInitialized()
    {
        return SPFacebook.Instance.IsInited;
    }

    public bool IsLoggedInForSync()
    {
        return IsLoggedInForRead;
    }

    public void LoginForSync(Action<bool> resultCallback)
    {
        LoginForRead(resultCallback);
    }

    public string GetUserId()
    {
        return AccessToken.CurrentAccessToken != null ? AccessToken.CurrentAccessToken.UserId : null;
    }

    public string GetAccessToken()
    {
        return AccessToken.CurrentAccessToken != null ? AccessToken.CurrentAccessToken.TokenString : null;
    }

    #endregion
}
