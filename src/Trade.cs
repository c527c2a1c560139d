/*
 * Models a trade between two users as a master record holding a map of offer keys, where each
 * offer is a SubTrade with a sender side and a receiver side. LoadTrade reads the master, then
 * each offer, then every pet each offer lists. It calls back with the assembled trade, or with
 * null when a read fails. StartTrade and AddEditLastSubTrade build offers in memory only: the
 * first offer when a trade begins, and an editable follow-up offer copied from the last one.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Firebase.Database;

public class Trade
{
    [JsonProperty(PropertyName = "userIdStarter")]
    public string UserIdStarter;
    [JsonProperty(PropertyName = "userIdReceiver")]
    public string UserIdReceiver;

    [JsonProperty(PropertyName = "id")]
    public string Id;
    [JsonProperty(PropertyName = "state")]
    public string State;
    /// <summary>
    /// A value of -1 marks a timestamp that has not been set.
    /// </summary>
    [JsonProperty(PropertyName = "timeStart")]
    public long TimestampTradeStart = -1;
    [JsonProperty(PropertyName = "timeUpdate")]
    public long TimestampTradeUpdate = -1;

    /// <summary>
    /// LoadTrade uses only this map's keys and its count.
    /// </summary>
    [JsonProperty(PropertyName = "record")]
    public Dictionary<string, long> SubTradeKey = new Dictionary<string, long>();

    /// <summary>
    /// LoadTrade fills this with offer ids in ascending creation-time order.
    /// </summary>
    [JsonIgnore] // assignment when fetch from data base
    public List<string> SubTradeKeyList = new List<string>();

    [JsonIgnore] // assignment when fetch from data base
    public List<SubTrade> SubTradeList = new List<SubTrade>();

    public Trade()
    {
    }

    public static void LoadTrade(string masterTradeId, Action<Trade> onLoadTradeFinish)
    {
        // The same check covers the master read and every offer read. It logs the problem, calls
        // onLoadTradeFinish with null, and returns true. A missing value counts as an error.
        Func<Task<DataSnapshot>, bool> isErrorExist = (Task<DataSnapshot> task) =>
        {
            if (task.IsFaulted || task.IsCanceled || task.Result == null || task.Result.Value == null)
            {
                if (task.Exception != null)
                    UnityEngine.Debug.LogError(task.Exception.InnerExceptions[0].ToString());
                else if (task.Result != null && task.Result.Value != null)
                    UnityEngine.Debug.LogError(task.Result.GetRawJsonValue());
                else
                    UnityEngine.Debug.LogError("No Result");
                onLoadTradeFinish(null);
                return true;
            }
            return false;
        };

        // Each answer is handled on the main thread, so the offers and pets are gathered one at a time.
        DBRef.TradeReference.Child("master/" + masterTradeId).GetValueAsync().ContinueWith(taskMasterTrade => MainThread.Run(() =>
        {
            if (!isErrorExist(taskMasterTrade))
            {
                if (taskMasterTrade.IsCompletedSuccessfully)
                {
                    Trade masterTrade = JsonConvert.DeserializeObject<Trade>(taskMasterTrade.Result.GetRawJsonValue());
                    foreach (var subTradeEntry in masterTrade.SubTradeKey)
                    {
                        string key = subTradeEntry.Key;
                        // Offer records live under record/, using the same key as in the master's
                        // map.
                        DBRef.TradeReference.Child("record/" + key).GetValueAsync().ContinueWith(taskSubTrade => MainThread.Run(() =>
                        {
                            if (!isErrorExist(taskSubTrade))
                            {
                                if (taskSubTrade.IsCompletedSuccessfully)
                                {
                                    SubTrade subTrade = JsonConvert.DeserializeObject<SubTrade>(taskSubTrade.Result.GetRawJsonValue());
                                    // Links the offer back to its master so later edits can reach
                                    // the whole trade.
                                    subTrade.MasterTrade = masterTrade;
                                    subTrade.MasterTradeID = masterTrade.Id;

                                    Action checkIsLoadFinish = () =>
                                    {
                                        // Runs after each pet callback and once the offer is added; it
                                        // finishes only when every offer's pets are all loaded and
                                        // every listed offer has been added.
                                        if (masterTrade.SubTradeList.TrueForAll(each => (each.ContentReceiver.PetIdList.Count == each.ContentReceiver.PetList.Count) && (each.ContentSender.PetIdList.Count == each.ContentSender.PetList.Count)))
                                        {
                                            //if all pet loaded. check if all trade loaded

                                            if (masterTrade.SubTradeKey.Count == masterTrade.SubTradeList.Count)
                                            {
                                                // For example, with two offers where one lists two
                                                // pets, the check fails until both offers are in the
                                                // list and that offer's two pet lists each hold two
                                                // entries.
                                                masterTrade.SubTradeList.Sort((x, y) =>
                                                {
                                                    // Ascending creation time puts the newest offer
                                                    // last, which is the entry AddEditLastSubTrade
                                                    // takes.
                                                    return x.TimestampCreated.CompareTo(y.TimestampCreated);
                                                });

                                                masterTrade.SubTradeList.ForEach(each =>
                                                {
                                                    masterTrade.SubTradeKeyList.Add(each.Id);
                                                });

                                                onLoadTradeFinish(masterTrade);
                                            }
                                        }
                                    };

                                    Action<List<int>, List<PetInfo>> getAllPetDetail = (List<int> idList, List<PetInfo> petList) =>
                                    {
                                        // Every pet is requested. Each callback appends to
                                        // petList, so the list grows to match PetIdList in
                                        // callback order rather than id order.
                                        for (int i = 0; i < idList.Count; i++)
                                        {
                                            int petId = idList[i];
                                            DBPetMgr.Instance.GetOnePet(petId, false, (PetInfo petInfo) =>
                                            {
                                                petList.Add(petInfo);
                                                checkIsLoadFinish();
                                            });
                                        }
                                    };
                                    // Added before its pets load so the count check can see it; the
                                    // check also runs once here, for an offer with no pets.
                                    masterTrade.SubTradeList.Add(subTrade);
                                    getAllPetDetail(subTrade.ContentSender.PetIdList, subTrade.ContentSender.PetList);
                                    getAllPetDetail(subTrade.ContentReceiver.PetIdList, subTrade.ContentReceiver.PetList);
                                    checkIsLoadFinish();
                                }
                            }
                        }));
                    }
                    // A trade with no offers has nothing more to load.
                    if (masterTrade.SubTradeKey.Count == 0)
                        onLoadTradeFinish(masterTrade);
                }
            }
        }));
    }

    /// <summary>
    /// Builds the trade in memory only; nothing is written. The first offer runs from the starter
    /// to the receiver.
    /// </summary>
    public static Trade StartTrade(string selfUserID, string receiverUserID)
    {
        Trade newTrade = new Trade();
        newTrade.UserIdStarter = selfUserID;
        newTrade.UserIdReceiver = receiverUserID;
        newTrade.SubTradeList.Add(new SubTrade(selfUserID, receiverUserID, newTrade));
        return newTrade;
    }

    /// <summary>
    /// Appends a copy of the last offer with the roles swapped, so the signed-in user becomes the
    /// sender. An empty trade does nothing.
    /// </summary>
    public void AddEditLastSubTrade()
    {
        if (SubTradeList.Count == 0)
            return;
        SubTrade lastSubTrade = SubTradeList[SubTradeList.Count - 1];

        // SenderContent is the other user's side and receiverContent is the signed-in user's side,
        // whichever role each held in the last offer.
        SubTrade.TradeContent senderContent = lastSubTrade.ContentSender.UserId != DBUserMgr.Instance.SelfUserId ? lastSubTrade.ContentSender : lastSubTrade.ContentReceiver;

        SubTrade.TradeContent receiverContent = lastSubTrade.ContentReceiver.UserId == DBUserMgr.Instance.SelfUserId ? lastSubTrade.ContentReceiver : lastSubTrade.ContentSender;
        string newSenderUserId = senderContent.UserId;

        // Each user's pets, coins and gems carry over unchanged to that user's new side. For
        // example, if the other user sent 5 coins before, those 5 coins now sit on the receiver
        // side.
        SubTrade subTrade2Add = new SubTrade(DBUserMgr.Instance.SelfUserId, newSenderUserId, this);
        receiverContent.PetList.ForEach(each => { subTrade2Add.ContentSender.PetList.Add(each); });
        senderContent.PetList.ForEach(each => { subTrade2Add.ContentReceiver.PetList.Add(each); });

        subTrade2Add.ContentSender.Coins = receiverContent.Coins;
        subTrade2Add.ContentSender.Gems = receiverContent.Gems;
        subTrade2Add.ContentReceiver.Coins = senderContent.Coins;
        subTrade2Add.ContentReceiver.Gems = senderContent.Gems;

        SubTradeList.Add(subTrade2Add);
    }
}
