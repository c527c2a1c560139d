/*
 * Holds the edit scene's tool, grid, palette, pan and zoom settings, and saves or loads them as
 * JSON in a file under Application.persistentDataPath. Loading copies each field from a freshly
 * parsed instance into this one, and reset restores the same defaults as the field initializers.
 */
using System;
using UnityEngine;
using System.IO;

[Serializable]
public class EditSceneSettingCache
{
  public string toolType = "Pencil";
  public string grid = "Off";
  public string palette = "On";

  public float panX = 0;
  public float panY = 0;
  public float zoom = 0.8f;

  /// <summary>
  /// Private, so JsonUtility leaves it out of the saved JSON; it starts with a slash because it is
  /// appended directly to persistentDataPath.
  /// </summary>
  private string gameDataProjectFilePath = "/edit-scene-setting.json";


  public EditSceneSettingCache()
  {
  }

  public void reset()
  {
    toolType = "Pencil";
    grid = "Off";
    palette = "On";

    panX = 0f;
    panY = 0f;
    zoom = 0.8f;

  }

  public void saveToDisk()
  {

    string json = JsonUtility.ToJson(this);
    string filepath = Application.persistentDataPath + gameDataProjectFilePath;

    Debug.Log("EditSceneSettingCache::saveToDisk " + filepath);

    File.WriteAllText(filepath, json);
  }

  public void loadFromDisk()
  {
    string filepath = Application.persistentDataPath + gameDataProjectFilePath;

    Debug.Log("EditSceneSettingCache::loadFromDisk " + filepath);

    // File.ReadAllText throws when the file is missing, so isExist is the check to make first.
    string dataAsJson = File.ReadAllText(filepath);
    EditSceneSettingCache loadedData = JsonUtility.FromJson<EditSceneSettingCache>(dataAsJson);

    this.toolType = loadedData.toolType;
    this.grid = loadedData.grid;
    this.palette = loadedData.palette;

    this.panX = loadedData.panX;
    this.panY = loadedData.panY;
    this.zoom = loadedData.zoom;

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
