/*
 * A floater instance shifts every root object of all loaded scenes along X with the H and N keys.
 * Other instances raycast downward and pause that shifting when they find no ground.
 */
using UnityEngine;

public class TESTFLOAT : MonoBehaviour
{
    /// <summary>
    /// Shared by all instances, and each instance subtracts deltaTime every frame, so with three
    /// instances a 2-second block ends after about 0.67 seconds.
    /// </summary>
    static float blocktime = 0;
    public bool floater;
    public Transform t;
    private void Update()
    {
        blocktime -= Time.deltaTime;
        if (floater)
        {
            if (blocktime > 0) return;
            if (Input.GetKeyDown(KeyCode.H))
            {
                for (int i = 0; i < UnityEngine.SceneManagement.SceneManager.sceneCount; i++)
                {
                    GameObject[] objs = UnityEngine.SceneManagement.SceneManager.GetSceneAt(i).GetRootGameObjects();
                    foreach (var o in objs)
                    {
                        // H moves everything 10 units toward negative X; N below moves it back by
                        // the same amount.
                        o.transform.position -= new Vector3(10, 0, 0);
                    }
                }
            }

            if (Input.GetKeyDown(KeyCode.N))
            {
                for (int i = 0; i < UnityEngine.SceneManagement.SceneManager.sceneCount; i++)
                {
                    GameObject[] objs = UnityEngine.SceneManagement.SceneManager.GetSceneAt(i).GetRootGameObjects();
                    foreach (var o in objs)
                    {
                        o.transform.position -= new Vector3(-10, 0, 0);
                    }
                }
            }

            return;
        }

        RaycastHit hit;
        // Non-floater instances block the floater's keys for 2 seconds whenever nothing lies
        // within 10 units below them.
        if (!Physics.Raycast(transform.position, -Vector3.up, out hit, 10))
        {
            blocktime = 2;
            Debug.Log("Shit");
        }
    }
}
