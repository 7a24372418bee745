/*
 * Shows a timed toast and sets its text to the given message.
 */
using TMPro;

public class TextToast : HideGroup
{
	public float showTime;
	public TMP_Text text;

	public void Toast( string message )
	{
		ShowAndHide( showTime );
		text.text = message;
	}
}
