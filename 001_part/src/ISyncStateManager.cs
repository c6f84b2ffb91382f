using System;

/// <summary>
/// The sign-in that progress sync runs under: the user id keys the stored progress and its
/// encryption, the access token goes with each request.
/// </summary>
public interface ISyncStateManager
{
    bool IsInitialized();
    bool IsLoggedInForSync();
    void LoginForSync(Action<bool> resultCallback);
    string GetUserId();
    string GetAccessToken();
}
