/*
 * Looks up four named layers once in the static constructor and builds two inverted layer masks.
 * The first excludes pieces, the player and the literal bit 4 (layer 2), and the second also
 * excludes hands.
 */
using UnityEngine;

public static class CachedLayers
{
    public static readonly int jackArea;
    public static readonly int piece;
    public static readonly int hand;
    public static readonly int player;
    public static readonly int pushCastLayer1;
    public static readonly int pushCastLayer2;
    static CachedLayers()
    {
        jackArea = LayerMask.NameToLayer("jackArea");
        piece = LayerMask.NameToLayer("piece");
        hand = LayerMask.NameToLayer("hand");
        player = LayerMask.NameToLayer("Player");
        pushCastLayer1 = ~((1 << piece) | 4 | (1 << player));
        pushCastLayer2 = ~((1 << piece) | 4 | (1 << player) | (1 << hand));
    }
}
