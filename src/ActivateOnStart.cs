using UnityEngine;

public class ActivateOnStart : MonoBehaviour {

  public GameObject[] activate; // Objects which will be activated at start
  public GameObject[] deactivate; // Objects which will be deactivated at start

  void Start() {
    // Activation runs before deactivation, so an object listed in both ends up inactive.
    foreach (GameObject g in activate) {
      if (g != null) {
        g.SetActive(true);
      }
    }
    foreach (GameObject g in deactivate) {
      if (g != null) {
        g.SetActive(false);
      }
    }
  }
}
