/*
 * Recomputes each pet's comment count from two local JSON files and writes the totals back to the
 * database. DownloadComment saves the database's pets comment index to commentIndex.json, and
 * LoadFromDisk needs that file and commentRecords.json to exist before it runs. For each pet, the
 * count is its root comments plus every reply stored on them, with any "messageCounter" entries
 * left out.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Firebase;
using Firebase.Database;
using Firebase.Auth;
using Firebase.Storage;
using UnityEngine;
using UnityEngine.EventSystems;

public class CommentHelper : MonoBehaviour {
    public void SaveComment2Disk() {
    }

    public void ResetAllCounter() {

    }

    public static void DownloadComment() {
        // The data path is read here, on the main thread; the file is written when the data comes.
        string indexPath = Application.persistentDataPath + "/commentIndex.json";
        //Fetch data from Database
        DBRef.CommentReference.Child("pets")
        .GetValueAsync().ContinueWith(task => {
            // The raw JSON of the whole pets node replaces any earlier index file.
            string json = task.Result.GetRawJsonValue();
            System.IO.File.WriteAllText(indexPath, json);
        });
    }

    public static void LoadFromDisk() {

        Dictionary<string, object> UpdateCMCount = new Dictionary<string, object>();

        string commentIndexJson = System.IO.File.ReadAllText(Application.persistentDataPath + "/commentIndex.json");
        string commentRecords = System.IO.File.ReadAllText(Application.persistentDataPath + "/commentRecords.json");

        Dictionary<String, Comment> commentRecordList =
                JsonConvert.DeserializeObject<Dictionary<String, Comment>>(commentRecords);

        Dictionary<string, object> commentCounter = JsonConvert.DeserializeObject<Dictionary<String, object>>(commentIndexJson);


        //For each pet, count its Comment
        foreach (KeyValuePair<String, object> petComments in commentCounter) {

            // Pet keys must be integers, because int.Parse throws on any other key.
            int petKey = int.Parse(petComments.Key);
            int msgComment_Count = 0;
            JObject commentIDs = (JObject)petComments.Value;
            Dictionary<string, object> commentIDLists = commentIDs.ToObject<Dictionary<string, object>>();
            // "messageCounter" sits among the comment IDs but is not a comment, so it is dropped
            // before counting.
            if (commentIDLists.ContainsKey("messageCounter")) {
                commentIDLists.Remove("messageCounter");
            }
            msgComment_Count = commentIDLists.Count;
            //Calculate comment number:

            //get CM data from commentRecord
            foreach (KeyValuePair<string, object> rootCMid in commentIDLists) {
                string rootCM = (string)rootCMid.Value;

                // Each ID value must be a key in commentRecords.json, or the indexer throws
                // KeyNotFoundException.
                Comment commentContent = commentRecordList[rootCM];
                if (commentContent.AllReplyComment != null) {

                    if (commentContent.AllReplyComment.ContainsKey("messageCounter")) {
                        commentContent.AllReplyComment.Remove("messageCounter");
                    }
                    msgComment_Count += commentContent.AllReplyComment.Count;
                }
            }

            // For example, pet 3 with root comments c1 (2 replies) and c2 (no replies) gives 2 + 2
            // = 4 under "/publishedPet/3/cm".
            UpdateCMCount.Add("/publishedPet/" + petKey + "/cm", msgComment_Count);
        }


        //Update Comment-Count number
        DBRef.PetReference.UpdateChildrenAsync(UpdateCMCount)
            .ContinueWith(task => {
                if (task.IsCompletedSuccessfully) {
                    Debug.Log("OK Done");
                }
            })
            ;
    }

}
