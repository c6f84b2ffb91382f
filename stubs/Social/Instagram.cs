// Stand-in of the social plug-in's SPInstagram: sharing an image succeeds and is kept in memory;
// the result comes through the event on the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum InstagramPostResult { RESULT_OK, RESULT_FAILED }

public class SPInstagram
{
    private static SPInstagram instance;
    private readonly List<(Texture2D image, string text)> posts = new List<(Texture2D, string)>();

    public static event Action<InstagramPostResult> OnPostingCompleteAction;

    static SPInstagram() { Host.OnReset += () => { instance = null; OnPostingCompleteAction = null; }; }

    public static SPInstagram Instance { get { return instance ?? (instance = new SPInstagram()); } }

    /// <summary>What was shared, for tests and the host to see.</summary>
    public IReadOnlyList<(Texture2D image, string text)> Posts { get { return posts; } }

    public void Share(Texture2D image, string text)
    {
        Host.Schedule(0, () =>
        {
            if (image != null) posts.Add((image, text));
            OnPostingCompleteAction?.Invoke(image != null ? InstagramPostResult.RESULT_OK : InstagramPostResult.RESULT_FAILED);
        });
    }
}
