/*
 * Base for components that follow a typed preference. Start looks the pref up by name, applies its
 * current value through Set and subscribes Set to later changes. OnDestroy removes that
 * subscription.
 */
using UnityEngine;

public abstract class PrefWatcher<T> : MonoBehaviour {
  public string prefName;
  public Pref<T> pref {get; protected set;}

  protected virtual void Start() {
    if (PrefManager.one != null) {
      pref = PrefManager.Get<T>(prefName);
      // Also null when the name exists but holds another value type.
      if (pref == null) {
        Debug.LogError("Couldn't find pref \'" + prefName + "\' with type " + typeof(T).ToString(), gameObject);
        return;
      }
      Set(pref.Value);
      pref.OnValueChanged += Set;
    }
    else Debug.LogError("Couldn't find PrefManager", gameObject);
  }

  protected virtual void OnDestroy() {
    if (pref != null) pref.OnValueChanged -= Set;
  }

  protected abstract void Set(T newValue);
}
