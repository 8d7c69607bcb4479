/*
 * Fills a UI Dropdown with one option per sprite and selects the option whose text matches a
 * string stored in PlayerPrefs under SetPref's prefName. reload may first replace the sprites with
 * ones loaded from a persistent-data folder, with the default reticle placed first and its name
 * becoming the default value. An empty stored value is replaced by the default through
 * SetPref.set, which also raises its change event. getSprite maps an option name back to its
 * sprite.
 */
using UnityEngine;

[RequireComponent(typeof(UnityEngine.UI.Dropdown))]
public class DropdownFillOptions : MonoBehaviour
{
    [SerializeField]
    Sprite[] sprites;

    SetPref setPref;
    UnityEngine.UI.Dropdown dropdown;

    [SerializeField]
    string readSpritesFromPersistentPlayerDataDir = string.Empty;

    [SerializeField]
    string defaultPrefValue = "XX";

    void Start()
    {
        dropdown = GetComponent<UnityEngine.UI.Dropdown>();
        setPref = GetComponent<SetPref>();
        reload();
    }

    public void reload()
    {
        if (readSpritesFromPersistentPlayerDataDir.Length > 0)
        {
            var folderSprites = PersistentData.getSprites(readSpritesFromPersistentPlayerDataDir);
            folderSprites.Insert(0, GameData.s.settings.defaultReticle);
            defaultPrefValue = GameData.s.settings.defaultReticle.name;
            sprites = folderSprites.ToArray();
        }

        string currentPrefValue = defaultPrefValue;
        // GetString returns an empty string for a missing key, so on the first run the default is
        // stored.
        string storedPrefValue = PlayerPrefs.GetString(setPref.prefName);
        if (storedPrefValue.Length > 0)
        {
            currentPrefValue = storedPrefValue;
        }
        else
        {
            setPref.set(defaultPrefValue);
        }

        if (sprites.Length > 0 && !dropdown.captionImage.enabled)
        {
            dropdown.captionImage.sprite = sprites[0];
            dropdown.captionImage.enabled = true;
        }

        // Named sprites whose name is already an option's text are skipped, so calling reload
        // again does not duplicate them.
        foreach (Sprite sp in sprites)
        {
            if (sp != null && dropdownContains(sp.name))
            {
                continue;
            }

            if (sp == null)
            {
                dropdown.options.Add(new UnityEngine.UI.Dropdown.OptionData(string.Empty));
            }
            else
            {
                UnityEngine.UI.Dropdown.OptionData newOption = new UnityEngine.UI.Dropdown.OptionData(sp.name, sp);

                dropdown.options.Add(newOption);

                if (newOption.text == currentPrefValue)
                {
                    // Example: options empty, sprites A and B, stored value "B": B lands at index
                    // 1, and 1 becomes the selection.
                    dropdown.value = (dropdown.options.Count - 1);
                }
            }
        }
    }

    bool dropdownContains(string spName)
    {
        foreach (UnityEngine.UI.Dropdown.OptionData op in dropdown.options)
        {
            if (op.text == spName)
            {
                return true;
            }
        }

        return false;
    }

    public Sprite getSprite(string spName)
    {
        foreach (Sprite sp in sprites)
        {
            if (sp != null && sp.name == spName)
            {
                return sp;
            }
        }

        return null;
    }
}
