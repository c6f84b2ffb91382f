/*
 * Keeps the player's progress in step with a remote progress service over encrypted HTTP requests
 * that run as Unity coroutines. Each public send method first runs CheckLogin, which reports
 * whether sync is on and the account is logged in. Most sends then call DownloadProgress to fetch
 * the server copy, merge it into local PlayerPrefs and singletons, and pass the edited SyncDO to
 * UploadProgress. Requests are SyncDO objects serialized to JSON and Blowfish-encrypted with a key
 * derived from the user id, and replies are decrypted with the same key. Locally changed hints are
 * tracked as a PlayerPrefs "hints_delta" that the merge adds to the server count and a successful
 * upload clears.
 */
using BlowFishCS;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class SyncController : Singleton<SyncController> {
    /// <summary>
    /// SendRequest fills the three placeholders with the app id, the user id and a fixed sync type,
    /// so every request kind, upload or download, is posted to this one address.
    /// </summary>
    private const string ProgressUrl
        = "https://progress.example/services/progress/reg_progress.php?app={0}&syncid={1}&synctype={2}";

    /// <summary>
    /// Written into SyncDO.method so the service can tell request kinds apart, since they all share
    /// the same URL.
    /// </summary>
    private const string MethodUpload = "upload";
    private const string MethodDownloadFull = "download_full";
    private const string MethodDownloadHints = "download_hints";
    private const string MethodResetProgress = "reset_progress";

    /// <summary>
    /// Marker written into hint-like fields when a request must not carry a real count.
    /// SaveHintsData skips merging a server hint count equal to it, and UploadProgress leaves
    /// hints_delta untouched when the sent hints equal it.
    /// </summary>
    private const int HintsIgnoreValue = -888;

    /// <summary>
    /// Set in Awake. Every login check, access token and user id comes from it, and the user id is
    /// also the source of the encryption key, so no sync call works before Awake has run.
    /// </summary>
    private ISyncStateManager activeStateManager;


    /// <summary>
    /// Event is called after user progress has changed.
    /// </summary>
    public event Action OnSyncStateChanged;

    /// <summary>
    /// If true, next AppActivation event will be ignored
    /// </summary>
    public bool BlockNextFullUpdate { get; set; }

    /// <summary>
    /// Raised by SendLevelCompleted, SendIAP and SendHints around their download step.
    /// SyncFullProgress returns early while it is true, both before and after its own download.
    /// </summary>
    private bool IsUpdating { get; set; }

    /// <summary>
    /// Stored as the PlayerPrefs int "sync", where any value above 0 means on. Setting false turns
    /// sync off at once and logs an analytics event. Setting true turns sync on directly when
    /// already logged in; otherwise it shows a login popup and turns sync on only if the login
    /// callback reports success, with an error popup on failure.
    /// </summary>
    public bool IsSyncEnabled {
        get {
            return PlayerPrefs.GetInt("sync", 0) > 0;
        }
        set {
            if (!value) {
                SwitchSync(false);

                var parameters = new Dictionary<string, object>();
                parameters.Add("Levels", Singleton<PlayerProgressManager>.inst.CompletedLevelsCount);
                Singleton<AnalyticsController>.inst.RegisterEvent(
                    AnalyticsController.EventGroup.Game, "SyncOff", parameters);

                return;
            }

            if (activeStateManager.IsLoggedInForSync()) {
                SwitchSync(true);
            } else {
                var parameters = new Dictionary<string, object>();
                parameters.Add("Levels", Singleton<PlayerProgressManager>.inst.CompletedLevelsCount);
                Singleton<AnalyticsController>.inst.RegisterEvent(
                    AnalyticsController.EventGroup.Game, "SyncOn", parameters);

                Singleton<PopUp>.inst.Popup(
                    Localization.GetText("settings_sync_login"),
                    delegate () {
                        // Sync stays off until LoginForSync reports true; the same parameters
                        // dictionary is reused for the later SyncEnabled event.
                        activeStateManager.LoginForSync(delegate (bool result) {
                            if (result) {
                                SwitchSync(true);
                                Singleton<AnalyticsController>.inst.RegisterEvent(
                                    AnalyticsController.EventGroup.Game, "SyncEnabled", parameters, false);
                            } else {
                                Singleton<PopUp>.inst.PopupInfo(Localization.GetText("util_requestError"));
                            }
                        });
                    });
            }
        }
    }

    // Private methods ---------------------------------------------------

    private void Awake() {
        activeStateManager = Singleton<FacebookStateManager>.inst;
    }


    /// <summary>
    /// Enables or disables sync
    /// </summary>
    private void SwitchSync(bool enable) {
        // Stored before the event fires, so listeners that read IsSyncEnabled see the new value.
        PlayerPrefs.SetInt("sync", enable ? 1 : 0);

        if (OnSyncStateChanged != null) {
            OnSyncStateChanged();
        }

        // sync all progress on sync enabled state
        if (enable) {
            // Turning sync on starts a full two-way merge right away; turning it off sends
            // nothing.
            SyncFullProgress();
        }
    }


    /// <summary>
    /// Unity calls this with true when the app regains focus. A full sync runs unless
    /// BlockNextFullUpdate was set, and the flag is cleared either way, so setting it once skips
    /// exactly one resume.
    /// </summary>
    private void OnApplicationFocus(bool focus) {
        if (focus) {
            // Sync progress only if app has been brought back to foreground.
            if (!Singleton<SyncController>.inst.BlockNextFullUpdate) {
                Singleton<SyncController>.inst.SyncFullProgress();
            }

            Singleton<SyncController>.inst.BlockNextFullUpdate = false;
        }
    }


    /// <summary>
    /// Syncs full progress: service data, levels info, statistic, etc
    /// </summary>
    public void SyncFullProgress() {
        // The steps run in order: login check, full download, merge into local state via
        // SaveFullData, then upload of what the server lacks. Any failure just ends the chain
        // without a retry.
        StartCoroutine(CheckLogin(delegate (bool result) {
            if (!result) {
                return;
            }

            if (IsUpdating) {
                return;
            }

            StartCoroutine(DownloadProgress(MethodDownloadFull,delegate(bool result1, SyncDO syncDO) {
                if (!result1) {
                    return;
                }

                // Checked again because a partial send may have started while this download was in
                // flight.
                if (IsUpdating) {
                    return;
                }

                // Local progress is reset before SaveFullData runs, so the merge works against the
                // reset local state.
                if (syncDO.syncProgressDO != null && syncDO.syncProgressDO.serverProgressReseted) {
                    // Progress on server has been reset.
                    // Reset progress locally to keep game data consistent
                    Singleton<PlayerProgressManager>.inst.ResetProgress();
                }

                // SaveFullData returns the same object, now holding only the local levels and
                // treasures the server lacks plus local flags and hints; that is what gets
                // uploaded.
                syncDO = SaveFullData(syncDO);

                StartCoroutine(UploadProgress(syncDO));
            }));
        }));
    }

    /// <summary>
    /// Sends completed level name and treasury id (may be null)
    /// Uploads only small portion of data: completed level id, treasury id and hints.
    /// 
    /// 1. Downloads current data from the service: game progress, hints, etc.
    /// 2. Update server data with new completed level and new treasury, if any
    /// 3. Upload updated data to the service
    /// </summary>
    public void SendLevelCompleted(string levelCompleted, string treasure) {
        // Only the hints download is used here. Server hints are merged locally, then the level
        // (and the treasure, if not null) is appended to the server's own lists and everything is
        // sent back. DownloadProgress guarantees syncProgressDO is non-null, so only its lists
        // need null checks.
        StartCoroutine(CheckLogin(delegate (bool result) {
            if (!result) {
                return;
            }

            IsUpdating = true;

            StartCoroutine(DownloadProgress(MethodDownloadHints, delegate (bool result1, SyncDO syncDO) {
                if (!result1) {
                    IsUpdating = false;
                    return;
                }
                
                // save server hints but not progress
                SaveHintsData(syncDO);

                // update server data
                if (syncDO.syncProgressDO.completedLevels == null) {
                    syncDO.syncProgressDO.completedLevels = new List<String>();
                }
                syncDO.syncProgressDO.completedLevels.Add(levelCompleted);

                if (treasure != null) {
                    if (syncDO.syncProgressDO.treasuries == null) {
                        syncDO.syncProgressDO.treasuries = new List<String>();
                    }
                    syncDO.syncProgressDO.treasuries.Add(treasure);
                }

                // upload updated data to the service
                StartCoroutine(UploadProgress(syncDO));

                IsUpdating = false;
            }));
        }));
    }

    /// <summary>
    /// Uploads granny progress without downloading first. The three counters are set to
    /// HintsIgnoreValue so no real hint, score or purchase count is sent, and because hints equals
    /// the marker, UploadProgress keeps hints_delta.
    /// </summary>
    public void SendUncompletedGame() {
        StartCoroutine(
            CheckLogin(
                delegate(bool result) {
                    if (!result) {
                        return;
                    }

                    var syncDO = new SyncDO();
                    syncDO.syncProgressDO = new SyncProgressDO();
                    
                    // Send data which should not overwrite server data.
                    syncDO.syncProgressDO.hints = HintsIgnoreValue;
                    syncDO.syncProgressDO.circleBestScores = HintsIgnoreValue;
                    syncDO.syncProgressDO.purchasesCount = HintsIgnoreValue;

                    syncDO.FillGranny();

                    StartCoroutine(UploadProgress(syncDO));
                }));
    }

    /// <summary>
    /// Merges server hints, then overwrites the downloaded progress with local flags and counts via
    /// FillFlags and uploads. FillFlags also sets hints to the local count, so the upload carries
    /// the merged balance.
    /// </summary>
    public void SendIAP() {
        StartCoroutine(
            CheckLogin(
                delegate(bool result) {
                    if (!result) {
                        return;
                    }

                    IsUpdating = true;

                    StartCoroutine(
                        DownloadProgress(
                            MethodDownloadHints,
                            delegate (bool result1, SyncDO syncDO) {
                                if (!result1) {
                                    IsUpdating = false;
                                    return;
                                }

                                // save server hints
                                SaveHintsData(syncDO);

                                syncDO.FillFlags();

                                StartCoroutine(UploadProgress(syncDO));

                                IsUpdating = false;
                            }));
                }));
    }

    /// <summary>
    /// Sends hints saved locally since the last sync / load progress to the service.
    /// 
    /// 1. Downloads current data from the service: game progress, hints, etc.
    /// 2. Update server data with local hints
    /// 3. Upload updated data to the service
    /// </summary>
    public void SendHints() {
        // Don't sync hints changes if they matching to configured value
        // (saves requests traffic and time)
        if (Math.Abs(PlayerPrefs.GetInt("hints_delta", 0))
            < Singleton<BuildTypeSettings>.inst.SyncDeltaHints) {
            // With SyncDeltaHints at 3, a hints_delta of -2 stops here, while -3 or 4 goes on to
            // sync; the sign of the change does not matter.
            return;
        }

        StartCoroutine(
            CheckLogin(
                delegate(bool result) {
                    if (!result) {
                        return;
                    }

                    IsUpdating = true;

                    // After SaveHintsData, syncProgressDO.hints holds the server count plus the
                    // local delta, so the upload sends the merged balance and a successful upload
                    // then clears that delta.
                    StartCoroutine(
                        DownloadProgress(
                            MethodDownloadHints, 
                            delegate (bool result1, SyncDO syncDO) {
                                // On failure hints_delta is kept, so the change goes out on a
                                // later send that passes the threshold.
                                if (!result1) {
                                    IsUpdating = false;
                                    return;
                                }

                                // save server hints
                                SaveHintsData(syncDO);

                                // upload updated data to the service
                                StartCoroutine(UploadProgress(syncDO));

                                IsUpdating = false;
                            }));
                }));
    }

    /// <summary>
    /// Sends the reset progress request with minimal info about current device. 
    /// </summary>
    public void SendResetProgress() {
        // No download happens here: a fresh SyncDO holding only local flags and the hint count is
        // posted with the reset_progress method. Because hints is a real count, a successful post
        // also clears hints_delta.
        StartCoroutine(
            CheckLogin(
                delegate (bool result) {
                    if (!result) {
                        return;
                    }

                    var syncDO = new SyncDO();
                    syncDO.syncProgressDO = new SyncProgressDO();
                    syncDO.FillFlags();

                    StartCoroutine(UploadProgress(syncDO, MethodResetProgress));
                }));
    }

    /// <summary>
    /// Being a coroutine, it hands its result to the callback instead of returning it. It reports
    /// false when sync is off, when the state manager is still uninitialized after ten checks, or
    /// when the user is not logged in, and only the last case also turns sync off. A null callback
    /// is allowed.
    /// </summary>
    private IEnumerator CheckLogin(Action<bool> resultCallback) {
        Debug.Log("HEXUS, Check login");

        if (!IsSyncEnabled) {
            if (resultCallback != null) {
                resultCallback(false);
            }

            yield break;
        }

        int counter = 0;
        // Polls once a second: the first check runs at once, and the tenth failed check, about
        // nine seconds in, gives up. For example, if IsInitialized turns true on the fourth check,
        // three one-second waits pass and the login check continues.
        while (!activeStateManager.IsInitialized()) {
            counter += 1;
            if (counter >= 10) {
                // Login state is unknown yet: skip this sync, but leave sync on for the next one.
                if (resultCallback != null) {
                    resultCallback(false);
                }

                yield break;
            }
            yield return new WaitForSeconds(1);
        }

        if (!activeStateManager.IsLoggedInForSync()) {
            // Unlike the uninitialized case, a logged-out state disables sync, which also fires
            // OnSyncStateChanged.
            SwitchSync(false);

            if (resultCallback != null) {
                resultCallback(false);
            }

            yield break;
        }

        Debug.Log("HEXUS, Check login 2");

        if (resultCallback != null) {
            resultCallback(true);
        }
    }

    /// <summary>
    /// Posts a request carrying only the method, the token and the device info that the SyncDO
    /// constructor fills, then decrypts and parses the reply. The callback gets true with the
    /// parsed object only when the transport succeeds, the JSON parses, resultCode is 0 and
    /// syncProgressDO is present, so callers on success may use syncProgressDO without a null
    /// check.
    /// </summary>
    private IEnumerator DownloadProgress(string method, Action<bool, SyncDO> resultCallback) {
        var syncDO = new SyncDO();
        syncDO.method = method;
        syncDO.token = activeStateManager.GetAccessToken();

        var www = SendRequest(syncDO);

        yield return www;

        if (!string.IsNullOrEmpty(www.error)) {
            Debug.Log("HEXUS, Download progress, response error = " + www.error);

            if (resultCallback != null) {
                resultCallback(false, null);
            }

            yield break;
        }

        // The reply is decrypted with the same user-id-derived key that was used for the request.
        string responseString = Decrypt(www.bytes, activeStateManager.GetUserId());

        Debug.Log("HEXUS, Download progress, response string = " + responseString);

        // A parse failure is logged and handled like any other bad reply rather than thrown out of
        // the coroutine.
        try {
            syncDO = JsonFx.Json.JsonReader.Deserialize<SyncDO>(responseString);
        } catch (Exception ex) {
            Debug.Log(ex.ToString());
            syncDO = null;
        }

        if (syncDO == null || syncDO.resultCode != 0 || syncDO.syncProgressDO == null) {
            if (resultCallback != null) {
                resultCallback(false, null);
            }
            yield break;
        }

        if (resultCallback != null) {
            resultCallback(true, syncDO);
        }
    }

    /// <summary>
    /// Default upload, used by every send except SendResetProgress.
    /// </summary>
    private IEnumerator UploadProgress(SyncDO syncDO) {
        return UploadProgress(syncDO, MethodUpload);
    }

    /// <summary>
    /// Overwrites method and token on the given object, so a SyncDO from a download can be sent
    /// back as is. hints_delta is read before the request so that changes made while it is in
    /// flight survive. For example, the delta is 4 when sent, the player gets one more hint during
    /// the request making it 5, and after success it becomes 5 - 4 = 1. A failed upload only logs
    /// and leaves the delta for a later send.
    /// </summary>
    private IEnumerator UploadProgress(SyncDO syncDO, String method) {
        Debug.Log("HEXUS, Upload progress");

        syncDO.method = method;
        syncDO.token = activeStateManager.GetAccessToken();
        int sentHintsDelta = PlayerPrefs.GetInt("hints_delta", 0);

        var www = SendRequest(syncDO);

        yield return www;

        if (string.IsNullOrEmpty(www.error)) {
            Debug.Log("HEXUS, Upload progress, response = " + www.text);
            // The server now holds the hints sent, so the local change they carried is cleared.
            if (syncDO.syncProgressDO.hints != HintsIgnoreValue) {
                PlayerPrefs.SetInt("hints_delta", PlayerPrefs.GetInt("hints_delta", 0) - sentHintsDelta);
            }
        } else {
            Debug.Log("HEXUS, Upload progress, response error = " + www.error);
            yield break;
        }
    }

    /// <summary>
    /// Saves all user progress data to local environment
    /// </summary>
    private SyncDO SaveFullData(SyncDO syncDO) {
        // Merges the server copy into local state, then rewrites the same SyncProgressDO so it
        // describes what to upload. Levels and treasures are unioned, flags only turn on, the
        // score and purchase counts take the larger value, and the lists are cut down to local
        // items the server lacks. The caller must pass a non-null syncProgressDO, as
        // DownloadProgress ensures.
        var syncProgressDO = syncDO.syncProgressDO;

        // restore user id
        if (!string.IsNullOrEmpty(syncProgressDO.serverUserId) 
            && syncProgressDO.serverUserId != Singleton<PlayerProgressManager>.inst.UserId) {
            // The server's user id wins whenever it is non-empty and differs from the local one.
            Singleton<PlayerProgressManager>.inst.UserId = syncProgressDO.serverUserId;
        }

        // save completed levels
        var unmatchedCompletedLevelsFromLocal = new List<string>();
        if(syncProgressDO.completedLevels != null) {
            foreach(var completedLevel in syncProgressDO.completedLevels) {
                // Only levels not yet completed here are saved, so each server level is written at
                // most once per merge.
                if (!Singleton<PlayerProgressManager>.inst.IsLevelCompleted(completedLevel)) {
                    Singleton<PlayerProgressManager>.inst.SaveLevelCompleted(completedLevel);
                    // level has been opened on another device while it was in progress on current device
                    if (Singleton<GameView>.inst.isActive() 
                        && Singleton<GameView>.inst.currentLevel != null 
                        && Singleton<GameView>.inst.currentLevel.title == completedLevel) {
                        // If the player is inside the very level just marked complete from the
                        // server, the game view returns to the level list.
                        Singleton<GameView>.inst.DropToLevels();
                    }
                }
            }
        } else {
            syncProgressDO.completedLevels = new List<string>();
        }
        // Refreshed after all server levels are saved, so availability reflects the merged set
        // before the local scan below.
        Singleton<PlayerProgressManager>.inst.RefreshAvailableLevels();

        // fill unmatchedCompletedLevelsFromLocal list
        foreach (var localCompletedLevel in Singleton<LevelSerialization>.inst.AllLevelsList) {
            if (Singleton<PlayerProgressManager>.inst.IsLevelCompleted(localCompletedLevel.title)
                && !syncProgressDO.completedLevels.Contains(localCompletedLevel.title)) {
                unmatchedCompletedLevelsFromLocal.Add(localCompletedLevel.title);
            }
        }
        // From here on, completedLevels no longer mirrors the server list; it holds only what to
        // upload.
        syncProgressDO.completedLevels = unmatchedCompletedLevelsFromLocal;

        // save granny progress
        if (syncProgressDO.grannyProgress != null) {
            foreach(var key in syncProgressDO.grannyProgress.Keys) {
                // Server granny values overwrite local ones key by key, then FillGranny rebuilds
                // the map from PlayerPrefs for every pack that has a saved key.
                PlayerPrefs.SetInt(key, syncProgressDO.grannyProgress[key]);
            }
        }
        syncDO.FillGranny();

        // save treasuries
        var unmatchedTreasuriesFromLocal = new List<String>();
        if (syncProgressDO.treasuries != null) {
            foreach (var treasury in syncProgressDO.treasuries) {
                // Treasure ids not found locally are skipped; the treasury view redraws once after
                // all unlocks.
                Treasure t = Singleton<TreasuryController>.inst.FindTreasureById(treasury);
                if (t != null) {
                    t.Unlock();
                }
            }
            Singleton<TreasuryView>.inst.RefillImages();
        } else {
            syncProgressDO.treasuries = new List<String>();
        }

        // fill unmatchedTreasuriesFromLocal list
        foreach(var localTreasury in Singleton<TreasuryController>.inst.treasuries) {
            // Same diff as for levels: only unlocked local treasures missing from the server list
            // are kept for upload.
            if (localTreasury.Unlocked && !syncProgressDO.treasuries.Contains(localTreasury.treasuryId)) {
                unmatchedTreasuriesFromLocal.Add(localTreasury.treasuryId);
            }
        }
        syncProgressDO.treasuries = unmatchedTreasuriesFromLocal;

        // save flags
        if(syncProgressDO.removedAds && !Singleton<PlayerProgressManager>.inst.IsRemovedAds) {
            Singleton<PlayerProgressManager>.inst.SetRemovedAds();
        }

        if(syncProgressDO.advancedPackShown) {
            PlayerPrefs.SetInt("advanced_pack_popup_shown", 1);
        }

        if(syncProgressDO.masterPackUnlocked && !Singleton<PlayerProgressManager>.inst.IsMasterPackUnlocked) {
            Singleton<PlayerProgressManager>.inst.SetMasterPackUnlocked();
        }

        if(syncProgressDO.treasuryOpened) {
            PlayerPrefs.SetInt("treasury_opened", 1);
        }

        // For example, a local score of 120 and a server score of 150 gives 150, while a server
        // score of 90 leaves 120.
        if(PlayerPrefs.GetInt("circle_best_score", 0) < syncProgressDO.circleBestScores) {
            PlayerPrefs.SetInt("circle_best_score", syncProgressDO.circleBestScores);
        }

        if (syncProgressDO.gameCompleted) {
            PlayerPrefs.SetInt("game_completed_lev_" 
                + Singleton<BuildTypeSettings>.inst.MasterLastLevel, 1);
        }

        if (syncProgressDO.grannyUnlocked) {
            PlayerPrefs.SetInt("granny_unlocked", 1);
        }

        if (syncProgressDO.analyticsDisabled) {
            PlayerPrefs.SetInt("analytics_disabled", 1);
        }

        // firstLaunchTime travels as DateTime ticks; a zero value leaves the local date as it is.
        if (syncProgressDO.firstLaunchTime != 0) {
            PlayerPrefsUtils.SetDateTime(Singleton<Bravinor.ConsoleUtils>.inst.firstLaunchDatePrefsKey,
                new DateTime(syncProgressDO.firstLaunchTime));
        }

        if (PlayerPrefs.GetInt("purchases_count", 0) < syncProgressDO.purchasesCount) {
            PlayerPrefs.SetInt("purchases_count", syncProgressDO.purchasesCount);
        }

        // Hints are merged last, then FillFlags overwrites every flag and count in the object with
        // the just-merged local values for the upload.
        SaveHintsData(syncDO);
        syncDO.FillFlags();

        return syncDO;
    }

    /// <summary>
    /// Saves only hints data to local environment
    /// </summary>
    private void SaveHintsData(SyncDO syncDO) {
        Debug.Log("HEXUS, Save hints");

        SyncProgressDO syncProgressDO = syncDO.syncProgressDO;

        // A server count of -999 switches on unlimited hints locally and leaves
        // syncProgressDO.hints at -999.
        if (syncProgressDO.hints == -999) {
            Singleton<PlayerProgressManager>.inst.SetUnlimitedHints();
        } else {
            if (!Singleton<PlayerProgressManager>.inst.IsUnlimitedHints
                && syncProgressDO.hints != HintsIgnoreValue) {
                // The local balance becomes the server count plus the unsent local change, floored
                // at 0. For example, server 5 with delta -2 gives 3, and server 1 with delta -3
                // gives -2, stored as 0.
                int hintsDelta = PlayerPrefs.GetInt("hints_delta", 0);
                int newHints = syncProgressDO.hints + hintsDelta;

                Debug.Log("HEXUS, Local hints = " + Singleton<PlayerProgressManager>.inst.GetHintsAvalible());
                Debug.Log("HEXUS, Server hints = " + syncProgressDO.hints);
                Debug.Log("HEXUS, delta = " + hintsDelta);
                Debug.Log("HEXUS, Result hints = " + newHints);

                Singleton<PlayerProgressManager>.inst.SetHintsAvalible(newHints < 0 ? 0 : newHints);
            }

            // The object's hints is replaced by the local balance so that an upload of this object
            // carries it; this also happens when the merge above was skipped.
            syncProgressDO.hints = Singleton<PlayerProgressManager>.inst.GetHintsAvalible();
        }

        // refill menu views to inform user about current balance
        Singleton<PacksMenuView>.inst.Refill();
        Singleton<LevelsMenuView>.inst.Refill();
        Singleton<ShopView>.inst.Refill();
    }

    /// <summary>
    /// Builds the request for either direction: the user id goes into the URL, and the JSON body is
    /// encrypted with a key from the same user id and posted as the raw body. The returned WWW is
    /// what callers yield on.
    /// </summary>
    private WWW SendRequest(SyncDO syncDO) {
        string url = String.Format(ProgressUrl,
            Singleton<Bravinor.ConsoleUtils>.inst.appId,
            activeStateManager.GetUserId(), "FB");

        var requestBody = JsonFx.Json.JsonWriter.Serialize(syncDO);

        Debug.Log("HEXUS, Request url = " + url);
        Debug.Log("HEXUS, Request body length = " + requestBody.Length);

        var www = new WWW(url, Encrypt(requestBody, activeStateManager.GetUserId()));
        return www;
    }

    /// <summary>
    /// The key is the 40-character lowercase hex of the SHA-1 of the UTF-8 user id. Decrypt derives
    /// it the same way, so a reply encrypted for the same user id decodes.
    /// </summary>
    private byte[] Encrypt(string text, string keyId) {
        var sha1 = SHA1.Create();
        var key = HexStringFromBytes(sha1.ComputeHash(Encoding.UTF8.GetBytes(keyId)));

        var bf = new BlowFish(key);

        var encryptedData = bf.Encrypt_ECB(Encoding.UTF8.GetBytes(text));

        return encryptedData;
    }

    /// <summary>
    /// Uses the same key derivation as Encrypt, then decodes the decrypted bytes as UTF-8 for the
    /// JSON reader.
    /// </summary>
    private string Decrypt(byte[] data, string keyId) {
        var sha1 = SHA1.Create();
        var key = HexStringFromBytes(sha1.ComputeHash(Encoding.UTF8.GetBytes(keyId)));

        var bf = new BlowFish(key);

        return Encoding.UTF8.GetString(bf.Decrypt_ECB(data));
    }

    /// <summary>
    /// Converts byte data to String that contains two hex numbers per one byte of data
    /// </summary>
    private string HexStringFromBytes(byte[] bytes) {
        // For example, bytes 0x0A and 0xFF give "0aff"; the x2 format keeps leading zeros and uses
        // lowercase.
        var sb = new StringBuilder();
        foreach (byte b in bytes) {
            var hex = b.ToString("x2");
            sb.Append(hex);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Shape of the progress block on the wire; the JSON serializer uses the field names as keys,
    /// so renaming a field changes what is sent and read.
    /// </summary>
    private class SyncProgressDO {
        public List<string> completedLevels;
        public Dictionary<String, int> grannyProgress;
        public List<string> treasuries;
        public bool gameCompleted;
        public int hints;
        public bool removedAds;
        public bool advancedPackShown;
        public bool masterPackUnlocked;
        public bool treasuryOpened;
        public bool grannyUnlocked;
        public bool analyticsDisabled;
        public long firstLaunchTime;
        public int purchasesCount;
        public int circleBestScores;
        public bool serverProgressReseted;
        public String serverUserId;
    }

    /// <summary>
    /// Filled by the SyncDO constructor and sent with every request.
    /// </summary>
    private class SyncInfoDO {
        public string p;
        public string l;
        public string v;
        public string b;
        public string u;
        public string d;
    }

    /// <summary>
    /// Envelope for every request and reply: method and token identify the call, and resultCode is
    /// read from replies and must be 0 for DownloadProgress to accept them.
    /// </summary>
    private class SyncDO {
        public string token;
        public string method;
        
        public SyncProgressDO syncProgressDO;
        public SyncInfoDO syncInfoDO;
        public int resultCode;

        /// <summary>
        /// Every new SyncDO, including ones built only to download, gets its info block filled from
        /// the build settings, the device and PlayerProgressManager, so those singletons must be
        /// ready.
        /// </summary>
        public SyncDO() {
            syncInfoDO = new SyncInfoDO();
            syncInfoDO.p = BuildConfigurator.Instance.Common.PlatformId;
            syncInfoDO.l = BraviNor.PlatformUtils.Common.GetDeviceLocale();
            syncInfoDO.v = BraviNor.PlatformUtils.Common.GetAppVersionString();
            syncInfoDO.b = BuildConfigurator.Instance.CurrentBuildType.ToString();
            syncInfoDO.u = Singleton<PlayerProgressManager>.inst.UserId;
            syncInfoDO.d = Singleton<PlayerProgressManager>.inst.DeviceId;
        }

        /// <summary>
        /// Fills syncProgressDO field with game progress data: hints, game state
        /// and changed service data
        /// </summary>
        public SyncDO FillFlags() {
            // Creates the progress block when it is missing, so callers can use it on a bare
            // object.
            if (syncProgressDO == null) {
                syncProgressDO = new SyncProgressDO();
            }

            // Every field set here comes from local state and replaces whatever a download put
            // there; the method returns this for chaining.
            syncProgressDO.hints = Singleton<PlayerProgressManager>.inst.GetHintsAvalible();

            syncProgressDO.removedAds = Singleton<PlayerProgressManager>.inst.IsRemovedAds;
            syncProgressDO.advancedPackShown = PlayerPrefs.GetInt("advanced_pack_popup_shown", 0) > 0;
            syncProgressDO.masterPackUnlocked = Singleton<PlayerProgressManager>.inst.IsMasterPackUnlocked;
            syncProgressDO.treasuryOpened = PlayerPrefs.GetInt("treasury_opened", 0) > 0;
            syncProgressDO.circleBestScores = PlayerPrefs.GetInt("circle_best_score", 0);

            syncProgressDO.gameCompleted = PlayerPrefs.GetInt("game_completed_lev_" 
                + Singleton<BuildTypeSettings>.inst.MasterLastLevel, 0) > 0;

            syncProgressDO.grannyUnlocked = PlayerPrefs.GetInt("granny_unlocked", 0) > 0;
            syncProgressDO.analyticsDisabled = PlayerPrefs.GetInt("analytics_disabled", 0) > 0;
            syncProgressDO.firstLaunchTime = PlayerPrefsUtils.GetDateTime(
                Singleton<Bravinor.ConsoleUtils>.inst.firstLaunchDatePrefsKey).Ticks;
            syncProgressDO.purchasesCount = PlayerPrefs.GetInt("purchases_count", 0);

            return this;
        }

        /// <summary>
        /// Fills syncProgressDO field with granny progress data: no hints and no
        /// game progress data.
        /// </summary>
        public SyncDO FillGranny() {
            if (syncProgressDO == null) {
                syncProgressDO = new SyncProgressDO();
            }

            // Cleared rather than replaced so the map holds exactly the current local values;
            // packs with no saved key are left out instead of being sent as 0.
            if (syncProgressDO.grannyProgress != null) {
                syncProgressDO.grannyProgress.Clear();
            } else {
                syncProgressDO.grannyProgress = new Dictionary<String, int>();
            }

            foreach(var pack in Singleton<LevelSerialization>.inst.Packs) {
                if(PlayerPrefs.HasKey("granny_progress_lev_" + pack.packId)) {
                    syncProgressDO.grannyProgress.Add("granny_progress_lev_" + pack.packId,
                        PlayerPrefs.GetInt("granny_progress_lev_" + pack.packId));
                }
            }

            return this;
        }

        /// <summary>
        /// Converts all values of dic from string to encoded base64 strings
        /// </summary>
        public static Dictionary<String, String> DicToBase64(Dictionary<String, String> dic) {
            // Builds a new dictionary with the same keys and leaves the input unchanged. For
            // example, the value "ab" becomes "YWI=".
            var newDic = new Dictionary<String, String>();

            foreach (var key in dic.Keys) {
                var bytes = Encoding.UTF8.GetBytes(dic[key]);
                newDic[key] = Convert.ToBase64String(bytes);
            }

            return newDic;
        }

        /// <summary>
        /// Converts all values of dic from base64-encoded strings to plain strings
        /// </summary>
        public static Dictionary<String, String> DicFromBase64(Dictionary<String, String> dic) {
            // Inverse of DicToBase64. Convert.FromBase64String throws FormatException on a value
            // that is not valid Base64, and the exception is not caught here.
            var newDic = new Dictionary<String, String>();

            foreach (var key in dic.Keys) {
                var bytes = Convert.FromBase64String(dic[key]);
                newDic[key] = Encoding.UTF8.GetString(bytes);
            }

            return newDic;
        }
    }
}
