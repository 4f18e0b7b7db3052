/*
 * After a delay set through Utils.LateStart, replaces this placeholder with the GlobalLoader item
 * for instanceId, copying its position, scale and rotation.
 */
using UnityEngine;

public class InstanceMediator : MonoBehaviour
{
    [SerializeField]
    private int instanceId;

    void Start()
    {
        Utils.LateStart(3, this, () =>
        {
            // Destroy is deferred to the end of the frame, so this transform can still be read
            // below.
            Destroy(gameObject);
            var it = Sing<GlobalLoader>.get.CreateItem(instanceId);
            it.transform.position = transform.position;
            it.transform.localScale = transform.localScale;
            it.transform.rotation = transform.rotation;
        });
    }
}
