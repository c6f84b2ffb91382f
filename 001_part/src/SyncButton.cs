/*
 * Binds the shared toggle to the sync controller's IsSyncEnabled flag and redraws the switch
 * whenever OnSyncStateChanged fires.
 */
using UnityEngine;

public class SyncButton : ToggleButton {
    public override bool GetState()
    {
        return Singleton<SyncController>.inst.IsSyncEnabled;
    }

    protected override void SetState(bool value)
    {
        Singleton<SyncController>.inst.IsSyncEnabled = value;
    }

    protected override void SubscribeStateChangedEvent()
    {
        Singleton<SyncController>.inst.OnSyncStateChanged += OnStateChanged;
    }
}
