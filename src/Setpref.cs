/*
 * Writes a named string preference to PlayerPrefs and raises OnPrefValueChange after every write.
 * The Dropdown overload stores the selected option's text.
 */
using UnityEngine;

using UnityEngine.Events; // need this

public class SetPref : MonoBehaviour
{
    public string prefName;
    public UnityEvent OnPrefValueChange = new UnityEvent();

    public void set(string value)
    {
        PlayerPrefs.SetString(prefName, value);
        print("PlayerPrefs " + prefName + " = " + value);
        OnPrefValueChange.Invoke();
    }

    public void set(UnityEngine.UI.Dropdown dropdown)
    {
        set(dropdown.options[dropdown.value].text);
    }
}
