/*
 * Persists a list of CellPaletteDict entries as JSON in a file under
 * Application.persistentDataPath. isExist reports whether the file is there, and loadFromDisk
 * swaps in the parsed list instead of merging.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

[Serializable]
public class GamePaletteCache
{

  public List<CellPaletteDict> palettes = new List<CellPaletteDict>();

  /// <summary>
  /// Private, so JsonUtility leaves it out of the file; only the palettes list is written.
  /// </summary>
  private string gameDataProjectFilePath = "/game-palettes.json";


  public GamePaletteCache()
  {
  }

  public void saveToDisk()
  {

    string json = JsonUtility.ToJson(this);
    string filepath = Application.persistentDataPath + gameDataProjectFilePath;

    Debug.Log("GamePaletteCache::saveToDisk " + filepath);

    File.WriteAllText(filepath, json);

  }

  public void loadFromDisk()
  {
    string filepath = Application.persistentDataPath + gameDataProjectFilePath;

    Debug.Log("GamePaletteCache::loadFromDisk " + filepath);

    string dataAsJson = File.ReadAllText(filepath);
    GamePaletteCache loadedData = JsonUtility.FromJson<GamePaletteCache>(dataAsJson);

    this.palettes = loadedData.palettes;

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
