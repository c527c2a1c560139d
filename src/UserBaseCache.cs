/*
 * Persists one user's id and list of UserBaseDict entries as JSON in a file under
 * Application.persistentDataPath. loadFromDisk replaces both fields with the parsed values and
 * throws if the file is absent, so isExist is checked first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

[Serializable]
public class UserBaseCache
{
  public string userId;
  public List<UserBaseDict> bases = new List<UserBaseDict>();

  /// <summary>
  /// Private, so JsonUtility leaves it out of the JSON; only userId and bases are written.
  /// </summary>
  private string gameDataProjectFilePath = "/user-bases.json";


  public UserBaseCache()
  {
  }

  public void saveToDisk()
  {

    string json = JsonUtility.ToJson(this);
    string filepath = Application.persistentDataPath + gameDataProjectFilePath;

    Debug.Log("UserBaseCache::saveToDisk " + filepath);

    File.WriteAllText(filepath, json);

  }

  public void loadFromDisk()
  {
    string filepath = Application.persistentDataPath + gameDataProjectFilePath;

    Debug.Log("UserBaseCache::loadFromDisk " + filepath);

    string dataAsJson = File.ReadAllText(filepath);
    UserBaseCache loadedData = JsonUtility.FromJson<UserBaseCache>(dataAsJson);

    this.bases = loadedData.bases;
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
