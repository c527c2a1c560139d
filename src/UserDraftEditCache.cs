/*
 * Persists one user's id and a list of UserDraftDict entries as JSON in its own file under
 * Application.persistentDataPath, apart from the file UserDraftCache uses. loadFromDisk replaces
 * both fields with the parsed values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

[Serializable]
public class UserDraftEditCache
{

  public string userId;

  public List<UserDraftDict> drafts = new List<UserDraftDict>();

  private string gameDataProjectFilePath = "/user-draft-edit.json";


  public UserDraftEditCache()
  {
  }

  public void saveToDisk()
  {

    string json = JsonUtility.ToJson(this);
    string filepath = Application.persistentDataPath + gameDataProjectFilePath;

    Debug.Log("UserDraftEditCache::saveToDisk " + filepath);

    File.WriteAllText(filepath, json);

  }

  public void loadFromDisk()
  {
    string filepath = Application.persistentDataPath + gameDataProjectFilePath;

    Debug.Log("UserDraftEditCache::loadFromDisk " + filepath);

    // File.ReadAllText throws when the file is absent; isExist reports whether it is there.
    string dataAsJson = File.ReadAllText(filepath);
    UserDraftEditCache loadedData = JsonUtility.FromJson<UserDraftEditCache>(dataAsJson);

    this.drafts = loadedData.drafts;
    this.userId = loadedData.userId;

  }

  public bool isExist()
  {
    string filepath = Application.persistentDataPath + gameDataProjectFilePath;
    if (File.Exists(filepath))
    {
      return true;
    }
    else
    {
      return false;
    }
  }

}
