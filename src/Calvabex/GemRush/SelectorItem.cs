/*
 * Generic list entry backed by a Toggle. It holds a value of type T, shows that value in a label,
 * and raises onSelected or onDeselected when the Toggle changes. Setting Value redraws the label
 * through GenerateLabel, which subclasses override to format T.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Calvabex.GemRush {
  /// <summary>
  /// Awake adds a listener to this Toggle without a null check, so the component must exist.
  /// </summary>
  [RequireComponent(typeof(Toggle))]
  public class SelectorItem<T> : MonoBehaviour {

    public TMP_Text label;

    public event Action<SelectorItem<T>> onSelected;
    public event Action<SelectorItem<T>> onDeselected;

    private T _value = default(T);
    public virtual T Value {
      get {
        return _value;
      }
      set {
        _value = value;
        ShowValue();
      }
    }

    /// <summary>
    /// Reads and writes go to the Toggle. If there is no Toggle, the value reads as false and
    /// writes are ignored.
    /// </summary>
    public virtual bool isOn {
      get {
        Toggle toggle = GetComponent<Toggle>();
        return toggle != null && toggle.isOn;
      }
      set {
        Toggle toggle = GetComponent<Toggle>();
        if (toggle != null) {
          toggle.isOn = value;
        }
      }
    }

    ////////////// Protected & Private methods //////////////

    protected virtual void ShowValue() {
      if (label != null) {
        label.text = GenerateLabel();
      }
    }

    // Needs to be a function so it can be overridden
    public virtual string GenerateLabel() {
      return Value.ToString();
    }

    protected virtual void Awake() {
      GetComponent<Toggle>().onValueChanged.AddListener(Toggled);
    }

    /// <summary>
    /// The Toggle's true or false state selects which of the two events fires. Subscribers receive
    /// this item.
    /// </summary>
    protected virtual void Toggled(bool nowOn) {
      if (nowOn) {
        if (onSelected != null) {
          onSelected(this);
        }
      } else {
        if (onDeselected != null) {
          onDeselected(this);
        }
      }
    }

  }
}
