/*
 * Dims a set of UI images, legacy texts and TextMeshPro texts while the Button on the same object
 * is not interactable, and restores them when it becomes interactable again. Start takes a single
 * snapshot of each element's color into arrays indexed like the public arrays. Update compares the
 * button's interactable flag with the last value it saw and recolors only when that flag changes.
 * Colors set by other code after Start are overwritten by the snapshot on the next toggle.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DisabledEffect : MonoBehaviour
{
    public Image[] images;
    public Text[] text;
    public TextMeshProUGUI[] TMPText;
	/// <summary>
	/// Parallel to images: slot a holds the color images[a] had at Start, and slots for null
	/// entries keep the default color.
	/// </summary>
	private Color[] originalColorsImages; 
	private Color[] originalColorsText;
	private Color[] originalColorsTMP;
	private Button btn;

	/// <summary>
	/// This scales all four channels, alpha included, on top of disabledColorMult; e.g. white
	/// (1,1,1,1) with both defaults becomes (0.75,0.75,0.75,0.75).
	/// </summary>
	public float disabledScalarMult = 1;
    public Color disabledColorMult = new Color(0.75f, 0.75f, 0.75f, 0.75f);
    private bool wasInteractable;
    // Start is called before the first frame update
    void Start()
    {
        btn = GetComponent<Button>();
        // Without a Button, the snapshot arrays are never created, btn stays null and Update does
        // nothing.
        if (btn == null)
        {
            Debug.LogError("No button detected by DisabledEffect on object " + gameObject.name);
            return;
        }
        
        originalColorsImages = new Color[images.Length];
        for (int a = 0; a < images.Length; a++)
            if (images[a] != null)
                originalColorsImages[a] = images[a].color;

        originalColorsText = new Color[text.Length];
        for (int a = 0; a < text.Length; a++)
            if (text[a] != null)
                originalColorsText[a] = text[a].color;

        originalColorsTMP = new Color[TMPText.Length];
        for (int a = 0; a < TMPText.Length; a++)
            if (TMPText[a] != null)
                originalColorsTMP[a] = TMPText[a].color;

        // Starting at true means a button that begins disabled differs from this value, so it is
        // dimmed on the first Update.
        wasInteractable = true;
    }

    // Update is called once per frame
    void Update()
    {
        // The code acts only on a change of state, so the dimming is applied once rather than
        // compounding every frame.
        if (btn != null && btn.interactable != wasInteractable)
        {
            if (btn.interactable)
            {
                for (int a = 0; a < images.Length; a++)
                    if (images[a] != null)
                        images[a].color = originalColorsImages[a];

                for (int a = 0; a < text.Length; a++)
                    if (text[a] != null)
                        text[a].color = originalColorsText[a];

                for (int a = 0; a < TMPText.Length; a++)
                    if (TMPText[a] != null)
                        TMPText[a].color = originalColorsTMP[a];
            }
            else
            {
                // Dimmed colors are derived from the saved originals, not from the current colors,
                // so repeated toggles never darken any further.
                for (int a = 0; a < images.Length; a++)
                    if (images[a] != null)
                        images[a].color = originalColorsImages[a] * disabledColorMult * disabledScalarMult;

                for (int a = 0; a < text.Length; a++)
                    if (text[a] != null)
                        text[a].color = originalColorsText[a] * disabledColorMult * disabledScalarMult;

                for (int a = 0; a < TMPText.Length; a++)
                    if (TMPText[a] != null)
                        TMPText[a].color = originalColorsTMP[a] * disabledColorMult * disabledScalarMult;
            }

            wasInteractable = btn.interactable;
        }
    }
}
