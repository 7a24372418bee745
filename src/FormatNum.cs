/*
 * Multiplies a number by scale, formats it with the template, and sends the text to the onFormat
 * listeners.
 */
using UnityEngine;
using UnityEngine.UI;

public class FormatNum : MonoBehaviour {
  public string template = "{0:n0}";
  public float scale = 1;
  public InputField.SubmitEvent onFormat;

  public void Format(float val) {
    string s = string.Format(template, val * scale);
    onFormat.Invoke(s);
  }
}
