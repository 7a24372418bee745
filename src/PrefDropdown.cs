using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Calvabex;

/// <summary>
/// A dropdown on this object listing every value of the enum T through Label. Choosing an entry
/// sets the named pref, and the pref's value selects the entry.
/// </summary>
[RequireComponent(typeof(TMP_Dropdown))]
public abstract class PrefDropdown<T> : PrefWatcher<T> {
  protected TMP_Dropdown dropdown;
  protected List<T> values;

  protected override void Start() {
    dropdown = GetComponent<TMP_Dropdown>();
    values = EnumUtil.GetValues<T>().ToList();
    dropdown.options.Clear();
    foreach (var val in values) dropdown.options.Add(new TMP_Dropdown.OptionData(Label(val)));
    base.Start();
    dropdown.onValueChanged.AddListener(Chosen);
  }

  protected abstract string Label(T val);

  protected override void Set(T newValue) {
    dropdown.value = values.IndexOf(newValue);
  }

  protected virtual void Chosen(int index) {
    if (pref != null) pref.Value = values[index];
  }
}
