/*
 * Toggles background music from a button and keeps a 0/1 mute flag in the PlayerPrefs key
 * "muteMusic". Muting disables the AudioSource and swaps the button sprite.
 */
using UnityEngine;

using UnityEngine.UI;

[RequireComponent(typeof(Button))]
[RequireComponent(typeof(AudioSource))]
public class MusicToggle : MonoBehaviour
{
    public Sprite onSprite;
    public Sprite offSprite;

    Button bMusic;
    AudioSource asrc;
    int mutePref;

    void Start()
    {
        bMusic = GetComponent<Button>();
        asrc = GetComponent<AudioSource>();

        bMusic.onClick.AddListener(() =>
        {
            toggleMusic();
        });

        updateMutePref(PlayerPrefs.GetInt("muteMusic"));
    }

    void toggleMusic()
    {
        // Any value other than 1, including an unexpected stored number, toggles to muted.
        updateMutePref(mutePref == 1 ? 0 : 1);
    }

    void updateMutePref(int newPref)
    {
        mutePref = newPref;
        PlayerPrefs.SetInt("muteMusic", mutePref);
        asrc.enabled = mutePref == 1 ? false : true;
        bMusic.image.sprite = mutePref == 1 ? offSprite : onSprite;
    }
}
