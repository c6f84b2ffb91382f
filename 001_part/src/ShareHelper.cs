/*
 * Posts a texture with localized text and a tracking link to one of four networks, and reports the
 * outcome through one caller callback. Share stores the request in static fields that every
 * network routine and post helper reads later, so a second Share before the first finishes
 * overwrites the texture, text and callback. Each network path initializes or logs in as needed
 * and subscribes one-shot handlers to plugin completion events. Every outcome goes through
 * CallShareCallback, which clears the callback after its first call so that later events are
 * ignored.
 */
using System;
using UnityEngine;
using com.playGenesis.VkUnityPlugin;

public class ShareHelper
{
	public enum NetworkType
	{
		FB,
		Twitter,
		Instagramm,
		VK
	}

	public enum ShareType
	{
		LevelCompleted,
		GameCompleted,
		Treasury
	}

	/// <summary>
	/// Request state read by the asynchronous network handlers; it is assigned only in Share.
	/// </summary>
	private static NetworkType networkType;

	private static ShareType shareType;

	private static Texture2D shareTexture;
	private static string shareText;
	private static string shareLink;

	private static Action<bool> shareCallback;

	public static void Share(NetworkType network, ShareType share, Texture2D tex, Action<bool> callback, string level = null)
	{
		networkType = network;
		shareType = share;
		shareTexture = tex;
		// Text and link are derived from the fields assigned just above, so shareType and
		// networkType must be set first.
		shareText = GetShareText();
		shareLink = GetShareLink(level);
		shareCallback = callback;

		// A missing texture fails at once, before any network is contacted.
		if (shareTexture == null)
		{
			CallShareCallback(false);
			return;
		}

		switch (networkType)
		{
			case NetworkType.FB:
				{
					ShareFB();
				}
				break;

			case NetworkType.Twitter:
				{
					ShareTW();
				}
				break;

			case NetworkType.VK:
				{
					ShareVK();
				}
				break;

			case NetworkType.Instagramm:
				{
					ShareIN();
				}
				break;

			default:
				break;
		}
	}

	private static void ShareFB()
	{
		Action<FB_PostResult> fbPostResult = null;
		fbPostResult = (result) =>
		{
			SPFacebook.OnPostingCompleteAction -= fbPostResult;
			CallShareCallback(result.IsSucceeded);
		};
		// The post handler is registered before login so that it is in place when PostFB runs; a
		// failed login removes it again.
		SPFacebook.OnPostingCompleteAction += fbPostResult;

		if (FacebookStateManager.inst.IsLoggedInForPublish)
		{
			PostFB();
		}
		else
		{
			FacebookStateManager.inst.LoginForPublish((loginResult) =>
			{
				if (loginResult)
				{
					PostFB();
				}
				else
				{
					SPFacebook.OnPostingCompleteAction -= fbPostResult;
					CallShareCallback(false);
				}
			});
		}
	}

	private static void PostFB()
	{
		// Facebook receives only the image, with empty text; the share text and link are not sent.
		SPFacebook.Instance.PostImage(string.Empty, shareTexture);
	}

	private static void ShareTW()
	{
		// All three handlers are declared before they are assigned, so each can unsubscribe the
		// others on paths that end the flow early.
		Action<TWResult> twitterInitResult = null;
		Action<TWResult> twitterAuthResult = null;
		Action<TWResult> twitterPostResult = null;
		twitterInitResult = (result) =>
		{
			SPTwitter.Instance.OnTwitterInitedAction -= twitterInitResult;

			if (SPTwitter.Instance.IsInited)
			{
				if (SPTwitter.Instance.IsAuthed)
				{
					SPTwitter.Instance.OnAuthCompleteAction -= twitterAuthResult;
					PostTwitter();
				}
				else
				{
					SPTwitter.Instance.AuthenticateUser();
				}
			}
			else
			{
				SPTwitter.Instance.OnAuthCompleteAction -= twitterAuthResult;
				SPTwitter.Instance.OnPostingCompleteAction -= twitterPostResult;
				CallShareCallback(false);
			}
		};
		SPTwitter.Instance.OnTwitterInitedAction += twitterInitResult;

		twitterAuthResult = (result) =>
		{
			SPTwitter.Instance.OnAuthCompleteAction -= twitterAuthResult;

			if (result.IsSucceeded)
			{
				PostTwitter();
			}
			else
			{
				SPTwitter.Instance.OnPostingCompleteAction -= twitterPostResult;
				CallShareCallback(false);
			}
		};
		SPTwitter.Instance.OnAuthCompleteAction += twitterAuthResult;

		twitterPostResult = (result) =>
		{
			SPTwitter.Instance.OnPostingCompleteAction -= twitterPostResult;
			CallShareCallback(result.IsSucceeded);
		};
		SPTwitter.Instance.OnPostingCompleteAction += twitterPostResult;

		// Starts at the first missing step. Uninitialized goes through init, then auth, then post.
		// Initialized but unauthenticated drops the init handler. Fully ready drops both setup
		// handlers and posts directly, so they cannot fire later.
		if (!SPTwitter.Instance.IsInited)
		{
			SPTwitter.Instance.Init();
		}
		else if (!SPTwitter.Instance.IsAuthed)
		{
			SPTwitter.Instance.OnTwitterInitedAction -= twitterInitResult;
			SPTwitter.Instance.AuthenticateUser();
		}
		else
		{
			SPTwitter.Instance.OnTwitterInitedAction -= twitterInitResult;
			SPTwitter.Instance.OnAuthCompleteAction -= twitterAuthResult;
			PostTwitter();
		}
	}

	private static void PostTwitter()
	{
		SPTwitter.Instance.Post(shareText + " " + shareLink, shareTexture);
	}

	private static void ShareVK()
	{
		if (VKStateManager.inst.IsLoggedIn)
		{
			PostVK();
		}
		else
		{
			VKStateManager.inst.Login((loginResult) =>
			{
				if (loginResult)
				{
					PostVK();
				}
				else
				{
					CallShareCallback(false);
				}
			});
		}
	}

	/// <summary>
	/// Runs the wall photo upload as nested callbacks, defined in reverse so each can refer to the
	/// next: get the upload server, upload the texture, save the photo, then post to the wall. A
	/// null response or failed parse at any stage reports false and stops the chain.
	/// </summary>
	private static void PostVK()
	{
		Action<VkResponseRaw, object[]> postCallback = (response, data) =>
		{
            if (response.response == null)
            {
                CallShareCallback(false);
                return;
            }

			VKWallPostResponse postResponce = VKWallPostResponse.Parse(response.response);

			CallShareCallback(postResponce != null);
		};

		Action<VkResponseRaw, object[]> saveCallback = (response, data) =>
		{
            if (response.response == null)
            {
                CallShareCallback(false);
                return;
            }

			VKPhotoSaveResponse saveResponse = VKPhotoSaveResponse.Parse(response.response);

			if (saveResponse == null)
			{
                CallShareCallback(false);
				return;
			}

            // For example, owner_id 5 and id 7 give the attachments photo5_7 followed by the share
            // link, so the post carries both the photo and the link.
            string postMethod = string.Format("wall.post?message={0}&attachments=photo{1}_{2},{3}",
                shareText, saveResponse.owner_id, saveResponse.id, shareLink);
            VkApi.VkApiInstance.Call(postMethod, postCallback);
		};

		Action<VkResponseRaw, object[]> uploadCallback = (response, data) =>
		{
            if (response.response == null)
            {
                CallShareCallback(false);
                return;
            }
            
            VKPhotoUploadResponse uploadResponse = VKPhotoUploadResponse.Parse(response.response);

            if (uploadResponse == null)
            {
                CallShareCallback(false);
                return;
            }

            string saveMethod = string.Format("photos.saveWallPhoto?photo={0}&server={1}&hash={2}",
                uploadResponse.photo, uploadResponse.server, uploadResponse.hash);
            VkApi.VkApiInstance.Call(saveMethod, saveCallback);
        };

		Action<VkResponseRaw, object[]> getCallback = (response, data) =>
			{
				if (response.response == null)
				{
					CallShareCallback(false);
					return;
				}

                VKGetUploadServerResponse gotUploadServerResponse = VKGetUploadServerResponse.Parse(response.response);

                if (gotUploadServerResponse == null)
                {
                    CallShareCallback(false);
                    return;
                }

                VkApi.VkApiInstance.UploadPhotoCall(gotUploadServerResponse.upload_url, shareTexture, uploadCallback);
			};

		VkApi.VkApiInstance.Call("photos.getWallUploadServer", getCallback);
	}

	private static void ShareIN()
	{
		Action<InstagramPostResult> instagramPostResult = null;
		instagramPostResult = (result) =>
		{
			SPInstagram.OnPostingCompleteAction -= instagramPostResult;
			// Only RESULT_OK counts as success.
			CallShareCallback(result == InstagramPostResult.RESULT_OK);
		};
		SPInstagram.OnPostingCompleteAction += instagramPostResult;

		SPInstagram.Instance.Share(shareTexture, shareText + " " + shareLink);
	}

	private static string GetShareText()
	{
		switch (shareType)
		{
			case ShareType.Treasury:
				// LevelCompleted and any unlisted value fall through to the level-completed text.
				return Singleton<Localization>.inst["common_shareTreasuryText"];
			case ShareType.GameCompleted:
				return Singleton<Localization>.inst["common_shareGameCompletedText"];
			default:
				return Singleton<Localization>.inst["common_shareLevelCompletedText"];
		}
	}

	private static void CallShareCallback(bool success)
	{
		if (shareCallback == null)
			return;

		shareCallback(success);
		shareCallback = null;
	}

	private static string GetShareLink(string level)
	{
		switch (shareType)
		{
			case ShareType.Treasury:
				// Appends a percent-encoded referrer value; for example, Twitter with Treasury
				// decodes to utm_source=Twitter&utm_medium=ShareTreasury.
				return BuildConfigurator.Instance.Social.GameWebLink + "?referrer=utm_source%3D" + networkType.ToString() + "%26utm_medium%3DShareTreasury";
			case ShareType.GameCompleted:
				return BuildConfigurator.Instance.Social.GameWebLink + "?referrer=utm_source%3D" + networkType.ToString() + "%26utm_medium%3DShareGameCompleted";
			case ShareType.LevelCompleted:
				// A level adds utm_term; for example, level "12" appends %26utm_term%3D12, while a
				// null or empty level adds nothing.
				return BuildConfigurator.Instance.Social.GameWebLink + "?referrer=utm_source%3D" + networkType.ToString() + "%26utm_medium%3DShareLevel" + (string.IsNullOrEmpty(level) ? string.Empty : "%26utm_term%3D" + level);
			default:
				return BuildConfigurator.Instance.Social.GameWebLink;
		}
	}
}
