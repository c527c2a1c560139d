/*
 * Persists one user's id and list of UserDraftDict entries as JSON in a file under
 * Application.persistentDataPath, without the logging that the other caches do.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

[Serializable]
public class UserDraftCache
{

  public string userId;

  /// <summary>
  /// Has no initializer, so it is null on a new instance until it is loaded or assigned.
  /// </summary>
  public List<UserDraftDict> drafts;

  private string gameDataProjectFilePath = "/user-drafts-new.json";


  public UserDraftCache()
  {
  }

  public void saveToDisk()
  {

    string json = JsonUtility.ToJson(this);
    string filepath = Application.persistentDataPath + gameDataProjectFilePath;

    File.WriteAllText(filepath, json);

  }
  public void loadFromDisk()
  {
    string filepath = Application.persistentDataPath + gameDataProjectFilePath;

    // File.ReadAllText throws when the file is absent, so isExist should be checked first.
    string dataAsJson = File.ReadAllText(filepath);
    UserDraftCache loadedData = JsonUtility.FromJson<UserDraftCache>(dataAsJson);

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
