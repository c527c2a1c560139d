/*
 * Persists one user's id and list of UserPaletteDict entries as JSON under
 * Application.persistentDataPath. prepareForCache and restoreForCache pass the matching call to
 * every palette in the list. Neither the save nor the load calls them, so they run only when a
 * caller invokes them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

[Serializable]
public class UserPaletteCache
{
  public string userId;
  public List<UserPaletteDict> palettes = new List<UserPaletteDict>();

  private string gameDataProjectFilePath = "/user-palettes.json";


  public UserPaletteCache()
  {
  }

  public void prepareForCache()
  {
    // An empty list makes this a no-op.
    foreach (UserPaletteDict dict in palettes)
    {
      dict.prepareForCache();
    }
  }

  public void restoreForCache()
  {
    foreach (UserPaletteDict dict in palettes)
    {
      dict.restoreForCache();
    }
  }
  public void saveToDisk()
  {
    string json = JsonUtility.ToJson(this);
    string filepath = Application.persistentDataPath + gameDataProjectFilePath;

    Debug.Log("UserPaletteCache::saveToDisk " + filepath);

    File.WriteAllText(filepath, json);

  }

  public void loadFromDisk()
  {
    string filepath = Application.persistentDataPath + gameDataProjectFilePath;

    Debug.Log("UserPaletteCache::loadFromDisk " + filepath);

    string dataAsJson = File.ReadAllText(filepath);
    UserPaletteCache loadedData = JsonUtility.FromJson<UserPaletteCache>(dataAsJson);

    // Loading replaces the list, so a restoreForCache run after a load acts on the parsed entries,
    // not on the earlier ones.
    this.palettes = loadedData.palettes;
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
