using UnityEngine;

/* This module is intended to be used to separate the player movement as vectors/transformations of location and angle in
 * association with your camera control. This module helps as a context arbiter, that is, what type of navigation you will
 * use to move your camera about in 2D like a couch potato in a recliner with a mouse and keyboard to 3D in one like an astronaut
 * actually floating around in zero-g. These types of navestates library will help you toggle your camera into a nav-state to examine
 * 3D models in a display's virtual space */

/* This is a flight simulator in intent but it can be used for most any spatial choice you wish for a immersive game */

/*For a choice of which Modifiers you want to be active in the spatial player movement section of your code */
public static class NavModes
{
    public static int lastNavState = 0;

    /// <summary>
    /// Starts as ORBITAL_FLIGHT. Modes are plain ints from the constants below and are never
    /// validated.
    /// </summary>
    public static int navState = 1;

    public const int PLANET_SPACE_FLIGHT = 0;
    public const int ORBITAL_FLIGHT = 1;
    public const int AERO_FLIGHT = 2;
    public const int WALK = 3;
    public const int FOLLOW_SURFACE = 4;
    public const int UPPER_ATMO_FLIGHT = 5;
    public const int MARS_WALK = 6;
    public const int AERO_FLIGHT_FLAT = 7;

    public static readonly float FLIGHT_BANKING_LIMIT = 20;
    public static readonly float WALK_BANKING_LIMIT = 15;
    // Use this to check if Objects Custom Collision is allow in the current mode
    public static bool allowCustomNavCollisions;
    public static bool collisionsOn;

    /// <summary>
    /// Keeps only one step of history, so calling with the current mode makes lastNavState equal to
    /// navState.
    /// </summary>
    public static void ChangeMode(int newMode)
    {
        lastNavState = navState;
        navState = newMode;
    }
    /* update/add other navigation modes as you see fit
     * haveing as many options as needed is better than not having enough
     * for what you need to do in your game*/

}
