using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Keeps the player near the world's zero. Once the player is farther than threshold on the ground
/// plane, every root object is moved back by the player's offset, and the agents are told before
/// the move (UpdateOrigin) and after it (ReturnPosition).
/// </summary>
public class FloatingOrigin : MonoBehaviour
{
    /// <summary>
    /// Must keep the player inside CellLODManager's grid, which ends about 500 units from zero.
    /// </summary>
    public float threshold = 300f;
    public List<IFloatingOrigin> agents = new List<IFloatingOrigin>();

    private void LateUpdate()
    {
        var offset = Sing<Player>.get.transform.position;
        offset.y = 0;
        if (offset.magnitude < threshold) return;
        for (int i = 0; i < agents.Count; i++)
            agents[i].UpdateOrigin(offset);
        foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects())
            root.transform.position -= offset;
        for (int i = 0; i < agents.Count; i++)
            agents[i].ReturnPosition();
    }
}
