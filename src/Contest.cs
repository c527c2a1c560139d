/*
 * Contest is a record in the Firebase Realtime Database, read and written under
 * DBRef.ContestReference and serialized with Newtonsoft JSON through short property names. The two
 * static GetContest overloads either list the contests whose index entry matches a stage or read
 * one record, and both hand the result back through MainThread.Run. Load empties the three local
 * collections, then starts three separate reads: the record, the user's own pets and votes, and
 * the per-pet tallies. Each read sets its own flag, and IsLoaded becomes true only once all three
 * are set. The date properties add the setting's offsets, in seconds, to TimeStart, which is in
 * epoch milliseconds.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using Firebase.Database;

using UnityEngine;


// 比賽系統項目
public class Contest
{
    /// <summary>
    /// The member values are the numbers stored in the index. GetContest queries with (int)stage
    /// and casts stored longs back to the enum, so reordering the members changes which stored
    /// number means which stage.
    /// </summary>
    public enum eContestStages
    {
        // 未開始
        NotStarted,
        // 報名中
        Entering,
        // 投票中
        Voting,
        // 結束
        End
    }

    // 比賽碼,用於檢索
    [JsonProperty(PropertyName = "key")]
    public string Key;

    // 比賽設定碼,關聯比賽設定,包含比賽名字、參與要求、開始報名、截止報名、投票截止等時間設定
    [JsonProperty(PropertyName = "setting")]
    public string Setting;

    // 比賽實際開始時間,用於定位目前處於比賽流程哪個階段(未開始、報名中、投票中、結束)
    [JsonProperty(PropertyName = "time")]
    public long TimeStart;

    // 比賽階段,搜尋時由server指定其中一階段來確認有那些比賽項目仍在該階段
    [JsonProperty(PropertyName = "stage")]
    public eContestStages Stage;

    // 是否讀取過比賽狀態
    [JsonIgnore]
    public bool IsLoaded = false;

    // 自己參加的比賽無法報名其他寵物,換句話說只能有新增不能有移除,一旦參賽資料一律以最近一次時間為主
    [JsonIgnore]
    public List<int> SelfJoinedPet = new List<int>();

    // 自己過去版本有的投票記錄,避免使用者從刪除重灌後投票歷史被清掉,此時只能更新與之前投票不一樣的部分,可以使用紀錄以查詢是否有之前投過票
    [JsonIgnore]
    public Dictionary<int, int> VoteCountSelf = new Dictionary<int, int>();

    // 所有人投票紀錄
    [JsonIgnore]
    public Dictionary<int, int> VoteCountAllUser = new Dictionary<int, int>();


    // 建構子
    public Contest() { }

    // 搜尋到的比賽狀態時的建構子,初始狀態為等待程式讀取
    private Contest(string key, eContestStages stage)
    {
        // This is used by the stage search, which knows only the key and the stage. Setting stays
        // empty, so GetSetting returns null and the dates are MaxValue until Load copies the full
        // record in.
        Key = key;
        Stage = stage;
        IsLoaded = false;
    }

    // 更新時使用
    private void Copy(Contest contest)
    {
        // A record whose key differs from this one is ignored. For example, a deserialized record
        // without "key" has a null Key and leaves every field unchanged. The collections and
        // IsLoaded are never touched here.
        if (Key != contest.Key) return;
        Setting = contest.Setting;
        TimeStart = contest.TimeStart;
        Stage = contest.Stage;
    }

    #region 畫面顯示字串用
    // 比賽開始日期
    [JsonIgnore]
    public DateTime DateTimeContestInit
    {
        get
        {
            ContestSetting setting = GetSetting();
            // With no matching setting, all three date properties return DateTime.MaxValue. This
            // holds even here, where TimeStart alone would be enough.
            if (setting == null) return DateTime.MaxValue;
            return Utility.EpochStart.AddMilliseconds(TimeStart);
        }
    }

    // 開始投票日期
    [JsonIgnore]
    public DateTime DateTimeStartVoting
    {
        get
        {
            ContestSetting setting = GetSetting();
            if (setting == null) return DateTime.MaxValue;
            // Example: with TimeEntering 3600, voting starts one hour after the start instant
            // given by TimeStart.
            return Utility.EpochStart.AddMilliseconds(TimeStart).AddSeconds(setting.TimeEntering);
        }
    }

    // 結束投票日期
    [JsonIgnore]
    public DateTime DateTimeEndVoting
    {
        get
        {
            ContestSetting setting = GetSetting();
            if (setting == null) return DateTime.MaxValue;
            // Example: with TimeEntering 3600 and TimeVoting 7200, voting ends three hours after
            // the start.
            return Utility.EpochStart.AddMilliseconds(TimeStart).AddSeconds(setting.TimeEntering + setting.TimeVoting);
        }
    }
    #endregion

    // 取得對應的比賽設定
    public ContestSetting GetSetting()
    {
        // This returns null when Setting is empty or has no entry in SettingMgr's ContestSettings.
        if (string.IsNullOrEmpty(Setting) || !SettingMgr.Instance.ContestSettings.ContainsKey(Setting))
            return null;

        return SettingMgr.Instance.ContestSettings[Setting];
    }

    // 取得該時間點的比賽
    public static void GetContest(eContestStages stage2Search, Action<List<Contest>> onGetContest)
    {
        // 回傳比賽列表
        List<Contest> contestList = new List<Contest>();

        // 取得目前處於某個比賽階段的所有比賽
        DBRef.ContestReference.Child("index").OrderByValue().
            EqualTo((int)stage2Search).GetValueAsync().
            ContinueWith((recordTask) =>
            {
                // 取用及解析比賽列表資料
                if (recordTask.IsCompletedSuccessfully && recordTask.Result != null && recordTask.Result.Value != null)
                {
                    // Each child's key is a contest key and its value is a stage number, which
                    // Firebase returns as a long. If the read fails or nothing matches, the loop
                    // is skipped and the callback still gets an empty list.
                    foreach (DataSnapshot ds in recordTask.Result.Children)
                    {
                        Contest contest = new Contest(ds.Key, (eContestStages)(long)ds.Value);
                        contestList.Add(contest);
                    }
                }

                // 回傳工作
                if (onGetContest != null)
                    MainThread.Run(() => onGetContest(contestList));
            });
    }

    // 取得指定比賽碼的比賽
    public static void GetContest(string contestKey, Action<Contest> onGetContest)
    {
        // 取得指定比賽的基礎資料
        DBRef.ContestReference.Child(string.Format("record/{0}", contestKey)).
            GetValueAsync().
            ContinueWith((recordTask) =>
            {
                // 取用及解析比賽資料
                Contest contest = null;
                // If the read fails or there is no record, the callback gets null.
                if (recordTask.IsCompletedSuccessfully && recordTask.Result != null && recordTask.Result.Value != null)
                {
                    // Deserializing maps only the JsonProperty fields. The JsonIgnore collections
                    // come back empty and IsLoaded is false.
                    contest = JsonConvert.DeserializeObject<Contest>(recordTask.Result.GetRawJsonValue());
                }

                // 回傳工作
                if (onGetContest != null)
                    MainThread.Run(() => onGetContest(contest));
            });
    }

    // 領取參賽獎勵直接清掉,理論上會由server端呼叫一次(刪掉會導致每次從server GetList都要手動濾掉本機isClaim的參賽寵物)
    public void PetPrizeCollected(int petId)
    {
        // The local removal happens whether or not the database write succeeds. Setting the node
        // to null deletes it in Firebase.
        SelfJoinedPet.Remove(petId);

        DBRef.ContestReference.Child(string.Format("user/{0}/{1}/pet/{2}", DBUserMgr.Instance.SelfUserId, Key, petId)).SetValueAsync(null);
    }


    // 讀取比賽 - 不論是隨時變動或者依時間判斷讀取,判斷誰可以操作的工作須交給DBContestMgr
    public void Load()
    {
        IsLoaded = false;
        // The callbacks capture these flags. Whichever read finishes last, WaitForAll then sees
        // all three true and sets IsLoaded.
        bool isInfoLoaded = false;
        bool isSelfVoteHistoryLoaded = false;
        bool isAllVoteCountLoaded = false;

        // Clearing is required before a repeated Load. Dictionary.Add throws on a key that is
        // already present.
        SelfJoinedPet.Clear();
        VoteCountSelf.Clear();
        VoteCountAllUser.Clear();

        // 等待所有讀取結束
        Action WaitForAll = () => { if (isInfoLoaded && isSelfVoteHistoryLoaded && isAllVoteCountLoaded) IsLoaded = true; };
        
        // 比賽基礎資料
        DBRef.ContestReference.Child(string.Format("record/{0}", this.Key)).
            GetValueAsync().ContinueWith((task) => 
            {
                if (task != null)
                {
                    // If the record is absent, isInfoLoaded stays false and IsLoaded is never set
                    // by this Load.
                    if (task.Result != null && task.Result.Value != null)
                    {
                        Contest contest = JsonConvert.DeserializeObject<Contest>(task.Result.GetRawJsonValue());
                        Copy(contest);
                        isInfoLoaded = true;
                        WaitForAll();
                    }
                }
            });

        // 自己加入的寵物與投票記錄
        DBRef.ContestReference.Child(string.Format("user/{0}/{1}", DBUserMgr.Instance.SelfUserId, Key)).
            GetValueAsync().ContinueWith((task) =>
            {
                // A missing user node still counts as loaded; SelfJoinedPet and VoteCountSelf then
                // stay empty.
                if (task != null && task.IsCompleted)
                {
                    // 自己加入的寵物與投票記錄
                    if (task.Result != null && task.Result.Value != null)
                    {
                        // 参赛寵物
                        foreach (DataSnapshot ds in task.Result.Child("pet").Children)
                        {
                            // Child keys are pet ids stored as strings. Vote values arrive as
                            // longs and are narrowed to int.
                            if (ds.Value != null)
                                SelfJoinedPet.Add(int.Parse(ds.Key));
                        }

                        // 舊版投票紀錄 - 用途比對新投票內容時僅顯變化的寵物才會投票
                        foreach (DataSnapshot ds in task.Result.Child("vote").Children)
                        {
                            if (ds.Value != null)
                                VoteCountSelf.Add(int.Parse(ds.Key), (int)(long)ds.Value);
                        }
                    }

                    isSelfVoteHistoryLoaded = true;
                    WaitForAll();
                }
            });

        // 寵物與所獲得的票數記錄
        DBRef.ContestReference.Child(string.Format("vote/{0}/pet", Key)).
            GetValueAsync().ContinueWith((task) =>
            {
                if (task != null && task.IsCompleted)
                {
                    // A missing tally node still counts as loaded, leaving VoteCountAllUser empty.
                    if (task.Result != null && task.Result.Value != null)
                    {
                        foreach (DataSnapshot ds in task.Result.Children)
                        {
                            // 單一寵物目前的玩家票數
                            int currentVoteCount = (int)(long)ds.Value;
                            int petId = int.Parse(ds.Key);

                            // 儲存到目前的玩家票數
                            VoteCountAllUser.Add(petId, currentVoteCount);
                        }
                    }
                    isAllVoteCountLoaded = true;
                    WaitForAll();
                }
            });
    }
    
    // 投票 - 理論上只能照順序投(報名->投票->結果),不會有同時段兩個contest在發生,一旦發現進行中和我瀏覽的contest不同要先轉到進行中里刷新畫面,投票要避免投錯contest
    public void VotePet(Dictionary<int, int> petIdVoteCountPair, Action<bool> onFinishVote)
    {
        string selfUserId = DBUserMgr.Instance.SelfUserId;
        string deviceId = SystemInfo.deviceUniqueIdentifier;

        // 先確認是否該裝置剛剛投過票
        DBRef.ContestReference.Child(string.Format("vote/{0}/device/{1}", Key, deviceId)).
            GetValueAsync().ContinueWith((checkVoteHistory) =>
            {
                // The vote goes ahead only if the device read succeeded and no entry exists for
                // this device. An existing entry or a failed read makes the callback report false.
                if (checkVoteHistory != null && checkVoteHistory.IsCompletedSuccessfully)
                {
                    if (checkVoteHistory.Result == null || checkVoteHistory.Result.Value == null)
                    {
                        // 按照順序執行的更新動作,查看有幾隻被投票就更新幾隻
                        Dictionary<string, object> updateChildrenAsyncParam = new Dictionary<string, object>();
                        foreach (KeyValuePair<int, int> kvp in petIdVoteCountPair)
                        {
                            // Both paths are set to the count given, replacing any earlier value
                            // rather than adding to it.
                            updateChildrenAsyncParam[string.Format("/user/{0}/{1}/vote/{2}", selfUserId, Key, kvp.Key)] = kvp.Value;
                            updateChildrenAsyncParam[string.Format("/voteRecord/{0}/{1}/{2}",Key, kvp.Key, selfUserId)] = kvp.Value;

                            // 由於要鎖住檔案就無法做到一次updateChildrenAsync就把vote和pet都更新,因此修改pet投票數時須確認沒有更新device才能更新
                            int voteCount = -1;
                            DBRef.ContestReference.Child(string.Format("vote/{0}/pet/{1}", Key, kvp.Key)).
                                RunTransaction(mutableData =>
                                {
                                    // If the pet's node is absent, the data is left unchanged and
                                    // the transaction still succeeds. The handler can run more
                                    // than once, and voteCount keeps the value from the last run.
                                    // Example: a stored 5 with kvp.Value 2 becomes 7, and
                                    // voteCount holds 5.
                                    if (mutableData != null && mutableData.Value != null)
                                    {
                                        voteCount = (int)(long)mutableData.Value;
                                        mutableData.Value = voteCount + kvp.Value;
                                    }
                                    return TransactionResult.Success(mutableData);
                                }).ContinueWith((task) =>
                                {
                                    // This runs once per voted pet; each success writes the same
                                    // user id as the device marker.
                                    if (task.IsCompletedSuccessfully && voteCount > -1)
                                    {
                                        DBRef.ContestReference.Child(string.Format("vote/{0}/device/{1}", Key, deviceId)).SetValueAsync(selfUserId);
                                    }
                                });
                        }

                        // 更新寵物獲得票數
                        DBRef.ContestReference.UpdateChildrenAsync(updateChildrenAsyncParam).
                            ContinueWith((task) => 
                            {
                                // Only the multi-path update decides the reported result; the
                                // tally transactions are not waited for. Unlike GetContest, the
                                // callback is not routed through MainThread.Run.
                                if (task != null && onFinishVote != null)
                                    onFinishVote(task.IsCompletedSuccessfully);
                            });
                        // Returning here keeps the false result below from also being reported.
                        return;
                    }
                }

                // 回傳狀態
                if (onFinishVote != null)
                    onFinishVote(false);
            });
    }

    // 把寵物設定為參賽中
    public void PetJoinContest(PetInfo pet, Action onFinishJoinPet)
    {
        Dictionary<string, object> updateChildrenAsyncParam = new Dictionary<string, object>();

        string selfUserId = DBUserMgr.Instance.SelfUserId;
        int petId = pet.PetId;
        
        // 需要在個人比賽紀錄底下新增/更新資料:參加時間戳記,使用ServerValue.Timestamp讓服務器填寫時間戳記
        updateChildrenAsyncParam[string.Format("/user/{0}/{1}/pet/{2}", selfUserId, Key, petId)] = ServerValue.Timestamp;
        // 需要在投票記錄底下新增/更新資料:投票總數,屬於這隻寵物的用戶(用來確認是否可以更新寵物)
        updateChildrenAsyncParam[string.Format("/vote/{0}/pet/{1}", Key, petId)] = 0;
        // This maps the pet id to its owner's user id. The publishedPet write below is separate
        // and is not awaited.
        updateChildrenAsyncParam[string.Format("/vote/{0}/user/{1}", Key, petId)] = selfUserId;
        updateChildrenAsyncParam[string.Format("/voteRecord/{0}/{1}/{2}", Key, petId, selfUserId)] = 0;
        // 也需要寵物PublishedPet的記錄上添加這一筆,我們在個人比賽紀錄就不會再另外更新Key了
        DBRef.PetReference.Child(string.Format("publishedPet/{0}/contest", petId)).SetValueAsync(Key);

        // On success, JoinedContest is set on the main thread before the callback. On failure, the
        // callback is never called. SelfJoinedPet is not updated here; Load refills it.
        DBRef.ContestReference.UpdateChildrenAsync(updateChildrenAsyncParam).
            ContinueWith((task) => MainThread.Run(() =>
                {
                    if (task != null && task.IsCompletedSuccessfully)
                    {
                        pet.JoinedContest = Key;
                        if (onFinishJoinPet != null)
                            onFinishJoinPet();
                    }
                }));
    }

}
