/*
 * Persists a list of CellBaseDict entries as JSON in a file under Application.persistentDataPath.
 * isExist reports whether the file is there, and loadFromDisk replaces the list with the parsed
 * one instead of merging into it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

[Serializable]
public class GameBaseCache
{

  public List<CellBaseDict> bases = new List<CellBaseDict>();

  private string gameDataProjectFilePath = "/game-bases.json";


  public GameBaseCache()
  {
  }

  public void saveToDisk()
  {

    string json = JsonUtility.ToJson(this);
    string filepath = Application.persistentDataPath + gameDataProjectFilePath;

    Debug.Log("GameBaseCache::saveToDisk " + filepath);

    File.WriteAllText(filepath, json);

  }

  public void loadFromDisk()
  {
    string filepath = Application.persistentDataPath + gameDataProjectFilePath;

    Debug.Log("GameBaseCache::loadFromDisk " + filepath);

    // File.ReadAllText throws when the file is absent, so isExist should be checked first.
    string dataAsJson = File.ReadAllText(filepath);
    GameBaseCache loadedData = JsonUtility.FromJson<GameBaseCache>(dataAsJson);

    this.bases = loadedData.bases;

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
