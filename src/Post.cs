/*
 * Models a feed post that is stored in a realtime database as JSON, plus the client-side state
 * needed to show it. The static fetchers page through either the global records list or the
 * signed-in user's watch list ten keys at a time. They return posts newest-first on the main
 * thread. Each fetched post starts LoadTarget, which asks the pet manager for the pet and, for
 * ordinary posts, the post image. It sets IsLoaded once those arrive, and only then does
 * RebuildAndCreatePreviewSprite draw anything. Publishing charges the user's server balance first,
 * then bumps counters, writes the record and index entries, and uploads the PNG in parallel.
 */
using System;
using System.Collections.Generic;
using Firebase.Database;
using UnityEngine;
using Firebase.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Implements IFetchDataKey so fetch results can be sorted by StringKey. The JsonProperty names fix
/// the field names used in the stored records.
/// </summary>
public class Post : IFetchDataKey
{
    // to be serialize.
    [JsonProperty(PropertyName = "key")]
    public string PostKey;
    [JsonProperty(PropertyName = "type")]
    public ePostType PostType;
    [JsonProperty(PropertyName = "target")]
    public string Target;
    [JsonProperty(PropertyName = "userId")]
    public string UserId;
    [JsonProperty(PropertyName = "info")]
    public string Description;
    [JsonProperty(PropertyName = "time")]
    public long CreationTimeSpan;
    [JsonProperty(PropertyName = "isDel")]
    public bool IsDeleted;
    [JsonProperty(PropertyName = "obj")]
    public string JsonObj;

    // variables for client use:
    [JsonIgnore]
    public bool IsLoaded;
    /// <summary>
    /// Cache for PetId, where -1 means Target has not been parsed yet.
    /// </summary>
    [JsonIgnore]
    int petId = -1;
    DateTime _postCreationTime = DateTime.MaxValue;

    #region Constructor

    // For Compose a new Post to be uploaded.
    public Post(string pushKey, ePostType type, string target, string userId, string postDescription)
    {
        PostKey = pushKey;
        PostType = type;
        Target = target;
        UserId = userId;
        Description = postDescription;
        // Obj is set to an empty string rather than null, so the serialized record carries an
        // empty obj entry. CreationTimeSpan stays 0 here, and PublishPetRePost replaces it with a
        // server timestamp.
        JsonObj = string.Empty;
    }

    // For Fetch information from DB
    Post(string postKey, long timeCreated)
    {
        PostKey = postKey;
        CreationTimeSpan = timeCreated;
        // The load is asynchronous, so the constructor returns with only the key and time filled.
        // The remaining fields appear later, when the read completes.
        LoadPostData();
    }

    // private function for reload data. (mainly for replace the empty object create by Constructor)
    void CopyPostData(Post post)
    {
        // Copies only when the keys match, so a record read for another key leaves this object
        // unchanged. IsLoaded and the cached pet id and time are not touched.
        if (PostKey == post.PostKey)
        {
            PostType = post.PostType;
            Target = post.Target;
            UserId = post.UserId;
            Description = post.Description;
            CreationTimeSpan = post.CreationTimeSpan;
            IsDeleted = post.IsDeleted;
            JsonObj = post.JsonObj;
        }
    }

    #endregion

    #region Properties

    [JsonIgnore]
    public int Key { get { return (int)CreationTimeSpan; } }

    [JsonIgnore]
    public string StringKey { get { return PostKey; } }

    [JsonIgnore]
    public int PetId
    {
        get
        {
            // Target holds the pet id only for NewPet and Post types, so for other types PetId
            // stays -1. For these two types Target must be an integer string, or Int32.Parse
            // throws.
            if (PostType == ePostType.NewPet || PostType == ePostType.Post)
            {
                if (petId == -1) // make sure Parse only happen once.
                    petId = Int32.Parse(Target);
            }
            return petId;
        }
    }

    [JsonIgnore]
    public PetInfo PetData
    {
        get
        {
            // Reading PetId first is what fills the petId cache that the two later lookups use.
            if (DBPetMgr.Instance.PetCacheWithId.ContainsKey(PetId) && DBPetMgr.Instance.PetCacheWithId[petId] != null)
            {
                return DBPetMgr.Instance.PetCacheWithId[petId];
            }
            return null;
        }
    }

    [JsonIgnore]
    public DateTime PostCreationTime
    {
        get
        {
            if (_postCreationTime == DateTime.MaxValue)
            {
                // Computed once and then cached. For example, a CreationTimeSpan of 1000 gives one
                // second after Utility.EpochStart, converted to local time.
                _postCreationTime = Utility.EpochStart.AddMilliseconds(CreationTimeSpan).ToLocalTime();
            }
            return _postCreationTime;
        }
    }

    // Caution: it works like a singleton. The image side is responsible to figure out its own for size changed and won't rebuild if size is the same as current.
    static readonly Rect rect = new Rect(0, 0, 300, 300);
    /// <summary>
    /// The centered pivot and the 300 by 300 rect above are shared by every preview sprite. They
    /// assume the texture size that BuildPreviewSprite enforces.
    /// </summary>
    static readonly Vector2 pivot = new Vector2(0.5f, 0.5f);

    /// <summary>
    /// Does nothing until LoadTarget has set IsLoaded. NewPet posts hand off to the pet's own
    /// preview, while Post posts build from the downloaded image. Both arguments are passed by ref,
    /// so a caller can start with nulls and reuse whatever comes back.
    /// </summary>
    public void RebuildAndCreatePreviewSprite(ref Texture2D tex, ref Dictionary<string, Sprite> sprite2Render)
    {
        if (IsLoaded)
        {
            // stilllook with post data ready
            if (PostType == ePostType.NewPet && PetData != null)
            {
                PetData.RebuildAndCreatePreviewSprite(ref tex, ref sprite2Render);
            }
            // still look with withized post data ready`
            else if (PostType == ePostType.Post)
            {
                BuildPreviewSprite(ref tex, ref sprite2Render);
            }
        }
    }

    void BuildPreviewSprite(ref Texture2D tex, ref Dictionary<string, Sprite> sprite2Render)
    {
        byte[] myRawData = null;
        // The raw bytes come from the pet manager's cache, which GetPetPostImage fills during
        // LoadTarget.
        if (DBPetMgr.Instance.PostImageData.ContainsKey(PostKey) && DBPetMgr.Instance.PostImageData[PostKey] != null)
        {
            myRawData = DBPetMgr.Instance.PostImageData[PostKey];
        }

        if (myRawData == null) // no data ever
        {
            return;
        }

        if (tex == null) //create a new texture
        {
            tex = new Texture2D(300, 300, TextureFormat.ARGB32, false);
            tex.filterMode = FilterMode.Point;
        }

        //compare with current texture size
        if (tex.width != 300 || tex.height != 300)
        {
            tex.Resize(300, 300);
        }

        //check if data need to reload
        if (tex.name != PostKey)
        {
            // The texture name records which post's bytes it holds, so a repeat call for the same
            // post skips the upload. LoadRawTextureData expects raw pixel data sized for a 300 by
            // 300 ARGB32 texture.
            tex.LoadRawTextureData(myRawData);
            tex.Apply(false);
            tex.name = PostKey;
        }

        //rebuild Sprite
        if (sprite2Render == null)
        {
            sprite2Render = new Dictionary<string, Sprite>();
        }
        else
        {
            // The dictionary is cleared rather than replaced, so the caller's instance ends up
            // holding only the one new sprite, under the key stillpreview.
            sprite2Render.Clear();
        }

        Sprite newSprite = Sprite.Create(tex, rect, pivot, 99.5f, 0, SpriteMeshType.Tight);
        newSprite.name = "stillpreview";
        sprite2Render.Add(newSprite.name, newSprite);
    }

    #endregion

    #region static function

    /// <summary>
    /// Pages backwards through posts. With a start key, the query ends at that key, so the last ten
    /// keys at or before it come back. The start key itself is skipped because it was the last item
    /// of the previous page. For example, a page ending at key K returns K plus nine older keys; K
    /// is dropped, leaving nine new posts. The first page, with a null key, returns up to ten.
    /// </summary>
    public static void GetPostIndex(Action<List<IFetchDataKey>> OnFetchComplete, string postId2StartFetch = null)
    {
        var fetchQuery = DBRef.PostReference.Child("records").OrderByKey();
        if (!string.IsNullOrEmpty(postId2StartFetch))
        {
            fetchQuery = fetchQuery.EndAt(postId2StartFetch);
        }
        fetchQuery.LimitToLast(10).GetValueAsync().ContinueWith(newPetTask => MainThread.Run(() =>
        {
            List<IFetchDataKey> resultList = new List<IFetchDataKey>();
            // The callback always fires, with an empty list on error or no data, on Unity's main
            // thread.
            if (newPetTask.IsCompletedSuccessfully && newPetTask.Result != null && newPetTask.Result.Value != null)
            {
                foreach (DataSnapshot item in newPetTask.Result.Children)
                {
                    if (item.Value == null)
                        continue;
                    if (postId2StartFetch == item.Key)
                        continue;

                    Post post = JsonConvert.DeserializeObject<Post>(item.GetRawJsonValue());
                    // Starts loading the pet and the image, so IsLoaded can turn true before the
                    // caller draws.
                    post.LoadTarget();
                    resultList.Add(post);
                }
                // Push keys grow with creation time, so descending ordinal order puts the newest
                // posts first.
                resultList.Sort((x, y) => { return string.Compare(y.StringKey, x.StringKey, StringComparison.Ordinal); });
            }
            else if (newPetTask.Exception != null)
            {
                // Only the first inner exception is logged.
                Debug.LogError(newPetTask.Exception.InnerExceptions[0].Message);
            }
            if (OnFetchComplete != null)
            {
                OnFetchComplete(resultList);
            }
        }));
    }

    /// <summary>
    /// Uses the same paging as GetPostIndex, but over the signed-in user's watch list, whose
    /// entries map a post key to its time. Each entry becomes a Post through the private
    /// constructor, which loads the record in the background. The returned posts are therefore
    /// usually not filled in yet.
    /// </summary>
    public static void GetFollowingPostIndex(Action<List<IFetchDataKey>> OnFetchComplete, string postId2StartFetch = "")
    {
        string selfUserId = DBUserMgr.Instance.SelfUserId;
        var fetchQuery = DBRef.UserDataReference.Child("friend").Child(selfUserId).Child("watchList").OrderByKey();
        if (!string.IsNullOrEmpty(postId2StartFetch))
        {
            fetchQuery = fetchQuery.EndAt(postId2StartFetch);
        }
        fetchQuery.LimitToLast(10).GetValueAsync().ContinueWith(followingPetTask => MainThread.Run(() =>
        {
            List<IFetchDataKey> resultList = new List<IFetchDataKey>();
            if (followingPetTask.IsCompletedSuccessfully && followingPetTask.Result != null && followingPetTask.Result.Value != null)
            {
                foreach (DataSnapshot item in followingPetTask.Result.Children)
                {
                    if (postId2StartFetch == item.Key) // last post is fetch last time.
                        continue;
                    // The cast requires each watch-list value to be stored as an integer.
                    Post post = new Post(item.Key, (long)item.Value);

                    resultList.Add(post);
                }
                resultList.Sort((x, y) => { return string.Compare(y.StringKey, x.StringKey, StringComparison.Ordinal); });
            }
            else if (followingPetTask.Exception != null)
            {
                Debug.LogError(followingPetTask.Exception.InnerExceptions[0].Message);
            }
            if (OnFetchComplete != null)
            {
                OnFetchComplete(resultList);
            }
        }));
    }
    /// <summary>
    /// Reads the user's post index, which maps post keys to server timestamps. The count entry kept
    /// by PublishPetRePost is removed first. On failure or when there is no data, the callback is
    /// not called.
    /// </summary>
    public static void GetUserAllPostIndex(string userId, Action<Dictionary<string, object>> onGetPostIndex)
    {
        DBRef.PostReference.Child("user").Child(userId).GetValueAsync().ContinueWith(getUserPostIndexTask => MainThread.Run(() =>
        {
            if (getUserPostIndexTask.IsCompletedSuccessfully && getUserPostIndexTask.Result != null && getUserPostIndexTask.Result.Value != null)
            {
                Dictionary<string, object> record = (Dictionary<string, object>)getUserPostIndexTask.Result.Value;
                if (record.ContainsKey("count"))
                {
                    record.Remove("count");
                }
                if (onGetPostIndex != null)
                {
                    onGetPostIndex(record);
                }
            }
        }));
    }

    /// <summary>
    /// Nothing is written unless the server-side charge succeeds. After it does, the pet and user
    /// post counters are incremented, index entries are timestamped, and the record and image are
    /// written.
    /// </summary>
    public static void PublishPetRePost(int petId, byte[] petPostPNGImage, string message, Action<bool> OnFinishPublish)
    {
        if (!SettingMgr.Instance.PostPrices.ContainsKey("PetNewPostCoins") || !SettingMgr.Instance.PostPrices.ContainsKey("PetNewPostGems"))
        {
            return;
        }
        int coinPrice = SettingMgr.Instance.PostPrices["PetNewPostCoins"];
        int gemPrice = SettingMgr.Instance.PostPrices["PetNewPostGems"];

        // The prices are negated so the mutation subtracts them from the balance.
        DBUserMgr.Instance.MutateServerBankBalance(-coinPrice, -gemPrice, (int serverCoins, int serverGems, bool isMutateSuccess) =>
        {
            if (isMutateSuccess)
            {
                string selfUserId = DBUserMgr.Instance.SelfUserId;

                // A transaction reruns its function against the latest server value, so concurrent
                // publishes each add one. A null Value counts as zero, so the first post sets the
                // counter to 1.
                DBRef.PostReference.Child(string.Format("pets/{0}/count", petId)).RunTransaction(mutableData =>
                {
                    if (mutableData != null)
                    {
                        long currentCount = 0;
                        // Now increment the count by 1
                        if (mutableData.Value != null)
                        {
                            currentCount = (long)mutableData.Value;
                        }

                        mutableData.Value = currentCount + 1;
                    }
                    // Report *success* to the transaction with the new value.
                    return TransactionResult.Success(mutableData);
                });

                // Same increment for the user's counter, which GetUserAllPostIndex later strips
                // out of the index.
                DBRef.PostReference.Child(string.Format("user/{0}/count", selfUserId)).RunTransaction(mutableData =>
                {
                    if (mutableData != null)
                    {
                        long currentCount = 0;
                        // Now increment the count by 1
                        if (mutableData.Value != null)
                        {
                            currentCount = (long)mutableData.Value;
                        }

                        mutableData.Value = currentCount + 1;
                    }
                    // Report *success* to the transaction with the new value.
                    return TransactionResult.Success(mutableData);
                });

                // Both uploads run at once, and success is reported only when the second one of
                // them finishes (both answers are handled on the main thread, one after the
                // other). A failure reports false, and if the other upload also fails,
                // OnFinishPublish can be called twice.
                bool postInfo = false, postImage = false;
                Action waitForAll = () =>
                {
                    if (postInfo && postImage)
                    {
                        if (OnFinishPublish != null)
                        {
                            OnFinishPublish(true);
                        }
                    }
                };


                // compose a post for public user.
                DatabaseReference postReference = DBRef.PostReference.Child("records").Push();
                // Target holds the pet id as a string, so PetId can parse it back later.
                Post postInfoContent = new Post(postReference.Key, ePostType.Post, petId.ToString(), selfUserId, message);
                JObject jObject = JObject.FromObject(postInfoContent);
                // The client-side time is dropped before Utility.JsonInsertFirebaseTimestamp adds
                // a time entry back into the JSON text.
                jObject.Remove("time");
                string jsonContent = jObject.ToString();
                jsonContent = Utility.JsonInsertFirebaseTimestamp("time", jsonContent);

                // The user and pet index entries store server timestamps under the new key. These
                // writes are not awaited and do not affect OnFinishPublish.
                DBRef.PostReference.Child(string.Format("user/{0}/{1}", selfUserId, postReference.Key)).SetValueAsync(ServerValue.Timestamp);
                DBRef.PostReference.Child(string.Format("pets/{0}/{1}", petId, postReference.Key)).SetValueAsync(ServerValue.Timestamp);
                postReference.SetRawJsonValueAsync(jsonContent).ContinueWith(task => MainThread.Run(() =>
                {
                    if (task.IsCompletedSuccessfully)
                    {
                        postInfo = true;
                        waitForAll();
                    }
                    else if (task.IsFaulted || task.IsCanceled)
                    {
                        if (task.Exception != null)
                        {
                            Debug.LogError(task.Exception.InnerExceptions[0].Message);
                        }

                        if (OnFinishPublish != null)
                        {
                            OnFinishPublish(false);
                        }
                    }
                }));

                // upload photo
                // Create a storage reference from our storage service
                var photoStorage = FirebaseStorage.DefaultInstance.GetReferenceFromUrl(string.Format("gs://pet-app-bucket.example/PetPost/{0}.png", postReference.Key));

                // The image is stored under the same push key as the record.
                photoStorage.PutBytesAsync(petPostPNGImage).ContinueWith(task => MainThread.Run(() =>
                {

                    if (task.IsCompletedSuccessfully)
                    {
                        postImage = true;
                        waitForAll();
                    }
                    else if (task.IsFaulted || task.IsCanceled)
                    {
                        if (task.Exception != null)
                        {
                            Debug.LogError(task.Exception.InnerExceptions[0].Message);
                        }

                        if (OnFinishPublish != null)
                        {
                            OnFinishPublish(false);
                        }
                    }
                }));
            }
        });
    }
    #endregion

    /// <summary>
    /// Reads the record for PostKey, copies it into this object, then loads its target. An empty
    /// key returns at once with nothing loaded, and a missing record leaves the object as it is.
    /// </summary>
    public void LoadPostData()
    {
        if (string.IsNullOrEmpty(PostKey))
        {
            return;
        }
        DBRef.PostReference.Child("records/" + PostKey).GetValueAsync().ContinueWith(loadPostDataTask =>
        {
            if (loadPostDataTask.IsCompleted && loadPostDataTask.Result != null && loadPostDataTask.Result.Value != null)
            {
                Post postInfo = JsonConvert.DeserializeObject<Post>(loadPostDataTask.Result.GetRawJsonValue());
                CopyPostData(postInfo);
                LoadTarget();
            }
        });
    }

    public void LoadTarget()
    {
        // Once loaded, later calls do nothing.
        if (IsLoaded)
        {
            return;
        }
        // Posts of any other type are never marked loaded here.
        if (PostType == ePostType.NewPet)
        {
            // A NewPet post counts as loaded as soon as the pet request calls back.
            DBPetMgr.Instance.GetOnePet(this.PetId, false, (PetInfo pet) =>
            {
                IsLoaded = true;
            });
        }
        else if (PostType == ePostType.Post)
        {
            bool isPetLoaded = false;
            bool isPostImageLoaded = false;
            // Each callback reruns this check, so IsLoaded becomes true only after both the pet
            // and the image have called back, in either order.
            Action loadingCheck = () =>
            {
                IsLoaded = isPetLoaded && isPostImageLoaded;
            };
            DBPetMgr.Instance.GetOnePet(this.PetId, false, (PetInfo pet) =>
            {
                isPetLoaded = true;
                loadingCheck();
            });
            DBPetMgr.Instance.GetPetPostImage(PostKey, () =>
            {
                isPostImageLoaded = true;
                loadingCheck();
            });
        }
    }
}
