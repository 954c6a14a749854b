/*
 * Plays child audio sources by name. A source matches when its object name, with "Audio_" removed,
 * equals the requested name, and its pitch can be randomized within a range.
 */
using UnityEngine;

public class Speaker : MonoBehaviour
{
    public AudioSource[] audio = new AudioSource[0];
    // Use this for initialization
    void Start ()
    {
        if(audio.Length == 0)
        {
            // When the inspector array is left empty, every AudioSource in the children is
            // collected.
            audio = GetComponentsInChildren<AudioSource>();
        }
	}
	
	// Update is called once per frame
	void Update ()
    {
		
	}
    public void PlaySound(string name, float minPitch, float maxPitch)
    { 
        AudioSource a = GetSound(name);

        // Clamp constraints
        minPitch = Mathf.Clamp(minPitch, -3f, 3f);
        maxPitch = Mathf.Clamp(maxPitch, -3f, 3f);


        Debug.Log(maxPitch + ", " + minPitch);
        // Pitch only changes when the clamped range is non-empty. The one-argument overload passes
        // 1 and 1, so the source keeps its current pitch.
        if (maxPitch > minPitch)
        {
            a.pitch = Random.Range(minPitch, maxPitch);
        }

        a.Play();
    }
    public void PlaySound(string name)
    {
        PlaySound(name, 1, 1);
    }
    public AudioSource GetSound (string name)
    {
        // Returns the first match in array order, or null when no name matches.
        for(int i = 0; i < audio.Length; i++)
        {
            string n = audio[i].transform.name.Replace("Audio_", string.Empty);
            if (n.Equals(name))
            {
                return audio[i];
            }
        }
        return null;
    }
}
