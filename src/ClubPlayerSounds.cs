/*
 * Holds groups of sound clip names and returns a randomly chosen clip from a group each time a
 * property is read. The static constructor runs before any property is first used, so every later
 * load sees the full prefixed path.
 */
using UnityEngine;

public static class ClubPlayerSounds {

	static string[] browser = { "browser1" };
	static string[] action = { "action1", "action2", "action3", "action4", "action5", "action6" };
	static string[] drama = { "drama1", "drama2", "drama3", "drama4" };
	static string[] sit = { "sit1", "sit2", "sit3" };
	static string[] sitNoSee = { "sit1NoSee", "sit2NoSee" };
	static string[] banish = { "banish1","banish2","banish3" };

	static string[] drink = { "drink1", "drink2" };
	static string[] takeFree = { "takeFree1", "takeFree2" };

	static ClubPlayerSounds() {
		string[][] allArrays = new string[][]{ browser, action, drama, sit, sitNoSee, banish, drink, takeFree};
		const string addStr = "Sounds/man/";
		// The lambda rewrites each array's entries in place, so "sit2" becomes "Sounds/man/sit2"
		// while the fields keep pointing at the same arrays.
		Utils.Modify(allArrays, x => {
				for (int i = 0; i < x.Length; i++) {
					x [i] = addStr + x [i];
				}
			});
	}

	/// <summary>
	/// Each read picks a name again and calls Load, so two reads can return different clips.
	/// </summary>
	public static AudioClip actionSound => Res<AudioClip>.Load( Utils.random (action) );
	public static AudioClip browserSound => Res<AudioClip>.Load( Utils.random (browser) );
	public static AudioClip dramaSound => Res<AudioClip>.Load( Utils.random (drama) );
	public static AudioClip sitSound => Res<AudioClip>.Load( Utils.random (sit) );
	public static AudioClip sitNoSeeSound => Res<AudioClip>.Load( Utils.random (sitNoSee) );
	public static AudioClip drinkSound => Res<AudioClip>.Load( Utils.random (drink) );
	public static AudioClip banishSound => Res<AudioClip>.Load( Utils.random (banish) );
	public static AudioClip takeFreeSound => Res<AudioClip>.Load( Utils.random (takeFree) );

}
