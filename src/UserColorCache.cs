/*
 * Persists one user's id and list of RecentColorDict entries as JSON in a file under
 * Application.persistentDataPath. loadFromDisk replaces both fields with the parsed values and
 * throws if the file is absent, so isExist is checked first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

[Serializable]
public class UserColorCache
{
  public string userId;
  public List<RecentColorDict> recentColors = new List<RecentColorDict>();

  /// <summary>
  /// Private, so JsonUtility leaves it out of the JSON; only userId and recentColors are written.
  /// </summary>
  private string gameDataProjectFilePath = "/user-colors.json";


  public UserColorCache()
  {
  }

  public void saveToDisk()
  {

    string json = JsonUtility.ToJson(this);
    string filepath = Application.persistentDataPath + gameDataProjectFilePath;

    Debug.Log("UserColorCache::saveToDisk " + filepath);

    File.WriteAllText(filepath, json);

  }

  public void loadFromDisk()
  {
    string filepath = Application.persistentDataPath + gameDataProjectFilePath;

    Debug.Log("UserColorCache::loadFromDisk " + filepath);

    string dataAsJson = File.ReadAllText(filepath);
    UserColorCache loadedData = JsonUtility.FromJson<UserColorCache>(dataAsJson);

    this.recentColors = loadedData.recentColors;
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
