/*
 * Wraps the VK plugin login in a callback that reports success or denial once, and keeps the
 * outcome in IsLoggedIn.
 */
using System;

using com.playGenesis.VkUnityPlugin;

public class VKStateManager : Singleton<VKStateManager>
{
    public bool IsLoggedIn
    {
        get;
        private set;
    }

    public void Login(Action<bool> resultCallback)
    {
        // If the plugin already has a logged-in user, there is nothing to wait for.
        if (VkApi.VkApiInstance.isUserLoggedIn)
        {
            // The flag mirrors the plugin state here, so later callers checking IsLoggedIn skip
            // login.
            IsLoggedIn = true;

            if (resultCallback != null)
                resultCallback(true);

            return;
        }

        // Both handlers remove both subscriptions, so whichever of LoggedIn or AccessDenied fires
        // first ends the attempt.
        Action vkLoginResult = null;
        EventHandler<ErrorInfo> vkLoginFailResult = null;
        vkLoginResult = () =>
        {
            VkApi.VkApiInstance.LoggedIn -= vkLoginResult;
            VkApi.VkApiInstance.AccessDenied -= vkLoginFailResult;
            IsLoggedIn = true;

            if (resultCallback != null)
                resultCallback(IsLoggedIn);
        };

        vkLoginFailResult = (sender, info) =>
        {
            VkApi.VkApiInstance.LoggedIn -= vkLoginResult;
            VkApi.VkApiInstance.AccessDenied -= vkLoginFailResult;
            IsLoggedIn = false;

            if (resultCallback != null)
                resultCallback(IsLoggedIn);
        };

        VkApi.VkApiInstance.LoggedIn += vkLoginResult;
        VkApi.VkApiInstance.AccessDenied += vkLoginFailResult;
        VkApi.VkApiInstance.Login();
    }
}
