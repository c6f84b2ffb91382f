// Stand-in of the social plug-in's SPTwitter: init and authentication succeed, a post succeeds
// once authenticated and is kept in memory. Results come through the events on the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public class TWResult
{
    internal TWResult(bool succeeded) { IsSucceeded = succeeded; }

    public bool IsSucceeded { get; private set; }
}

public class SPTwitter
{
    private static SPTwitter instance;
    private readonly List<(string text, Texture2D image)> posts = new List<(string, Texture2D)>();

    public event Action<TWResult> OnTwitterInitedAction, OnAuthCompleteAction, OnPostingCompleteAction;

    static SPTwitter() { Host.OnReset += () => instance = null; }

    public static SPTwitter Instance { get { return instance ?? (instance = new SPTwitter()); } }

    public bool IsInited { get; private set; }

    public bool IsAuthed { get; private set; }

    /// <summary>What was posted, for tests and the host to see.</summary>
    public IReadOnlyList<(string text, Texture2D image)> Posts { get { return posts; } }

    public void Init()
    {
        Host.Schedule(0, () =>
        {
            IsInited = true;
            OnTwitterInitedAction?.Invoke(new TWResult(true));
        });
    }

    public void AuthenticateUser()
    {
        Host.Schedule(0, () =>
        {
            IsAuthed = IsInited;
            OnAuthCompleteAction?.Invoke(new TWResult(IsAuthed));
        });
    }

    public void Post(string text, Texture2D image)
    {
        Host.Schedule(0, () =>
        {
            bool ok = IsAuthed && !string.IsNullOrEmpty(text);
            if (ok) posts.Add((text, image));
            OnPostingCompleteAction?.Invoke(new TWResult(ok));
        });
    }
}
