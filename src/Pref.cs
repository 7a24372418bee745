using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A setting kept in PlayerPrefs. PrefManager finds it by name and loads and saves it under a key
/// built from its saveVersion and name.
/// </summary>
[Serializable]
public abstract class Pref {
  public string name;
  public int saveVersion;

  public abstract void Load(string key);
  public abstract void Save(string key);
}

/// <summary>
/// A typed pref; defaultValue is used while nothing is stored under the key. Setting Value raises
/// OnValueChanged when the value really changes.
/// </summary>
[Serializable]
public abstract class Pref<T> : Pref {
  public T defaultValue;
  public event Action<T> OnValueChanged;
  protected T _value;

  public T Value {
    get { return _value; }
    set {
      if (EqualityComparer<T>.Default.Equals(_value, value)) return;
      _value = value;
      if (OnValueChanged != null) OnValueChanged(value);
    }
  }

  public override void Load(string key) {
    Value = PlayerPrefs.HasKey(key) ? Read(key) : defaultValue;
  }

  public override void Save(string key) {
    Write(key, Value);
  }

  protected abstract T Read(string key);
  protected abstract void Write(string key, T val);
}

[Serializable]
public class FloatPref : Pref<float> {
  protected override float Read(string key) { return PlayerPrefs.GetFloat(key); }
  protected override void Write(string key, float val) { PlayerPrefs.SetFloat(key, val); }
}

[Serializable]
public class IntPref : Pref<int> {
  protected override int Read(string key) { return PlayerPrefs.GetInt(key); }
  protected override void Write(string key, int val) { PlayerPrefs.SetInt(key, val); }
}

[Serializable]
public class BoolPref : Pref<bool> {
  protected override bool Read(string key) { return PlayerPrefs.GetInt(key) != 0; }
  protected override void Write(string key, bool val) { PlayerPrefs.SetInt(key, val ? 1 : 0); }
}

/// <summary>
/// Stored as the enum's number, so reordering the enum changes what saved values mean.
/// </summary>
[Serializable]
public class EnumPref<T> : Pref<T> where T : struct, Enum {
  protected override T Read(string key) { return (T)Enum.ToObject(typeof(T), PlayerPrefs.GetInt(key)); }
  protected override void Write(string key, T val) { PlayerPrefs.SetInt(key, Convert.ToInt32(val)); }
}
