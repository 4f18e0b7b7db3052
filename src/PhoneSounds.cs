/*
 * Static sound accessors that load clips from Sounds/phonesounds through Res<AudioClip>.Load. Each
 * property builds its path from a fixed clip name. This class holds no cache of its own, so every
 * property read calls getSound again.
 */
using UnityEngine;

public static class PhoneSounds
{
	static string soundPath = "Sounds/phonesounds";
	/// <summary>
	/// Joins the folder path and the clip name with "/", for example "Sounds/phonesounds/click".
	/// </summary>
	static AudioClip getSound(string name)
	{
		return Res<AudioClip>.Load(soundPath + "/" + name);
	}

	public static AudioClip Click { get { return getSound("click"); } }
	public static AudioClip CloseWindow { get { return getSound("closewindow"); } }
	public static AudioClip Decrement { get { return getSound("decrement"); } }
	public static AudioClip Increment { get { return getSound("increment"); } }
	public static AudioClip No { get { return getSound("no"); } }
	public static AudioClip Notify { get { return getSound("notify"); } }
	public static AudioClip OpenWindow { get { return getSound("openwindow"); } }
	public static AudioClip Payment { get { return getSound("payment"); } }
	public static AudioClip Photo { get { return getSound("photo"); } }
	public static AudioClip SelectPaper { get { return getSound("selectPaper"); } }
	public static AudioClip Done { get { return getSound("done"); } }

}
