/*
 * Keeps the float, int and bool preferences set in the inspector, merges them into one dictionary
 * keyed by name on Awake, and loads each from storage. Each storage key is built from savePrefix,
 * the pref's saveVersion and its name. On application quit every pref is saved and
 * PlayerPrefs.Save is called. The static one field, set by the constructor, lets other components
 * look prefs up by name.
 */
using UnityEngine;
using System.Collections.Generic;

public class PrefManager : MonoBehaviour {
  // Doesn't have to be a singleton, but it's very convenient to have a centralized place to look for commonly used prefs
  public static PrefManager one;

  public string savePrefix = "Pref.";
  protected string saveStringSeparator = ".";

  public List<FloatPref> floatPrefs;
  public List<IntPref> intPrefs;
  public List<BoolPref> boolPrefs;
  public Dictionary<string,Pref> allPrefs;
  
  public PrefManager() {
    // The most recently constructed instance is the one that static lookups use.
    one = this;
  }

  public static Pref<T> Get<T>(string prefName) {
    // An unknown name throws KeyNotFoundException; a pref with that name but another value type
    // gives null because of the as cast.
    return one.allPrefs[prefName] as Pref<T>;
  }

  public static FloatPref fPref(string name) {
    return one.allPrefs[name] as FloatPref;
  }
  public static float fVal(string name, float defaultValue = 0) {
    var p = fPref(name);
    if (p != null) return p.Value;
    return defaultValue;
  }

  public virtual void LoadAll() {
    foreach (var p in allPrefs.Values) {
      p.Load(Key(p));
    }
    Debug.Log(allPrefs.Count + " Prefs loaded");
  }
  public virtual void SaveAll() {
    foreach (var p in allPrefs.Values) {
      p.Save(Key(p));
    }
    PlayerPrefs.Save();
    Debug.Log(allPrefs.Count + " Prefs saved");
  }

  protected virtual string Key(Pref p) {
    // For example, prefix "Pref." with a saveVersion of 2 and the name "UI.Enlarge" gives
    // "Pref.2.UI.Enlarge".
    return savePrefix + p.saveVersion + saveStringSeparator + p.name;
  }

  protected virtual void Awake() {
    // Created here, so a static lookup that runs before this Awake finds no dictionary.
    allPrefs = new Dictionary<string, Pref>();
    AddPrefsToDictionary();
    LoadAll();
  }

  protected virtual void AddPrefsToDictionary() {
    foreach (var p in floatPrefs) AddPref(p);
    foreach (var p in intPrefs) AddPref(p);
    foreach (var p in boolPrefs) AddPref(p);
  }

  protected virtual void AddPref(Pref p) {
    // Add throws on a duplicate name, including a name repeated across the three lists.
    allPrefs.Add(p.name, p);
  }

  protected virtual void OnApplicationQuit() {
    SaveAll();
  }
}
