/*
 * Exposes sound clips as static properties; each getter calls Res<AudioClip>.Load with a path
 * under Sounds on every read and stores nothing here, so any reuse of a loaded clip is up to that
 * loader.
 */
using UnityEngine;
public static class MySounds
{
    public static AudioClip TakeItem { get => Res<AudioClip>.Load("Sounds/take"); }
    public static AudioClip TakeItem2 { get => Res<AudioClip>.Load("Sounds/take2"); }
    public static AudioClip PutItem { get => Res<AudioClip>.Load("Sounds/put"); }
    public static AudioClip PutItemDelayed { get => Res<AudioClip>.Load("Sounds/putdelayed"); }
    public static AudioClip PutItemDelayed2 { get => Res<AudioClip>.Load("Sounds/putdelayed2"); }
    public static AudioClip ThrowItem { get => Res<AudioClip>.Load("Sounds/throw"); }
    public static AudioClip CardBuy { get => Res<AudioClip>.Load("Sounds/cardbuy"); }
    public static AudioClip WalletBuy { get => Res<AudioClip>.Load("Sounds/walletbuy"); }
}
