/*
 * When the SetPref value changes, looks up the sprite named by the stored preference and saves its
 * texture as the preferred reticle. It also shows that texture as the cursor for one second.
 */
using UnityEngine;

[RequireComponent(typeof(SetPref), typeof(DropdownFillOptions))]
public class SetReticlePref : MonoBehaviour
{
    SetPref setPref;
    DropdownFillOptions dropdownFillOptions;

    void Start()
    {
        setPref = GetComponent<SetPref>();
        setPref.OnPrefValueChange.AddListener(set);

        dropdownFillOptions = GetComponent<DropdownFillOptions>();
    }

    void set()
    {
        var spriteSelected = dropdownFillOptions.getSprite(PlayerPrefs.GetString(setPref.prefName));

        GameData.s.settings.preferredReticle = spriteSelected.texture;

        // The cursor hotspot is (16,16). resetCursor, invoked by name after one second, restores
        // the default cursor.
        Cursor.SetCursor(spriteSelected.texture, Vector2.one * 16, CursorMode.Auto);
        print("SetReticlePref: " + spriteSelected.name);

        Invoke("resetCursor", 1f);
    }

    void resetCursor()
    {
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
    }
}
