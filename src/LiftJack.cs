/*
 * A jack with three height steps that pushes up a rigidbody resting above it. While the player
 * aims at it within reach with an empty hand or a non-command item, left click raises one step and
 * right click lowers one. Each step swaps the mesh, and the mesh height sets currentHeight.
 * FixedUpdate then pushes the body found above with a spring-like force.
 */
using UnityEngine;

public class LiftJack : Raycast
{
    private static string jackTag = "jackArea";

    [SerializeField]
    private Mesh[] meshStates;
    [SerializeField]
    private AudioClip[] liftSounds;

    private Item itm;
    private ItemHighlight highlighter;
    private MeshFilter filter;
    private int currentStep;
    private Player pl;
    private float currentHeight;
    private float baseOffset;

    private Rigidbody rb;

    private void Start()
    {
        rb = GetComponent<Rigidbody>();

        filter = GetComponent<MeshFilter>();
        // Local height of the mesh's bottom face, taken from the starting mesh, so rays cast from
        // there start at the jack's base.
        baseOffset = filter.sharedMesh.bounds.center.y - filter.sharedMesh.bounds.extents.y;

        pl = Sing<Player>.get;
        itm = GetComponent<Item>();

        highlighter = base.gameObject.GetComponent<ItemHighlight>();

        if (highlighter == null)
            highlighter = base.gameObject.AddComponent<ItemHighlight>();

        ItemDescriptor.Code[] lmb_codes = new ItemDescriptor.Code[]
        {
                    new ItemDescriptor.Code(7208, "MouseHit"),
                    new ItemDescriptor.Code(7209, "MouseRight")
        };
        // The two control hints appear only while ReadyToUp holds.
        highlighter.AddConditionedData(7208, lmb_codes, x => ReadyToUp());
    }

    private bool ReadyToUp()
    {
        Item i = pl.GetCurrentItem();
        return i == null || i.GetComponent<CommandReceiver>() == null;
    }

    private int maxSteps = 3;

    public override void OnRaycast(float dist)
    {
    }
    public override void DuringCast(float dist)
    {
        base.DuringCast(dist);
        if (dist <= itm.castDistance && ReadyToUp())
        {
            if (Input.GetKeyDown(Controls.MouseHit))
            {
                // A sound plays only if the step will really change. At the top or bottom step the
                // click is silent.
                if (currentStep < maxSteps - 1)
                {
                    pl.PlaySound(liftSounds[0], 0.25f);
                }

                currentStep = Mathf.Min(currentStep + 1, maxSteps - 1);
                UpdateState();
            }
            else if (Input.GetKeyDown(Controls.MouseRight))
            {
                if (currentStep > 0)
                {
                    pl.PlaySound(liftSounds[1], 0.25f);
                }

                currentStep = Mathf.Max(currentStep - 1, 0);
                UpdateState();
            }
        }
    }

    private void FixedUpdate()
    {
        // Pushes only while raised, not held, and within about 32° of upright, since the dot
        // product must be at least 0.85.
        if (currentStep > 0 && !itm.busy && Vector3.Dot(transform.up, Vector3.up) >= 0.85f)
        {
            RaycastHit hit;
            Vector3 origin = transform.position + transform.up * baseOffset;
            if (Physics.Raycast(origin, transform.up, out hit, currentHeight + 0.1f, 1 << CachedLayers.jackArea))
            {
                // coef is 2/3 at step 1 and 1 at step 2. Force grows with how far the body sits
                // inside the lift height. For a hit at half of currentHeight on step 1, it is 18 *
                // mass * 0.5 * 2/3 = 6 * mass upward.
                float coef = ((float)(currentStep + 1) / maxSteps);
                Vector3 force = Vector3.up * 18 * hit.rigidbody.mass * Mathf.Clamp01((currentHeight - hit.distance) / currentHeight) * coef;
                Vector3 rbVel = hit.rigidbody.GetPointVelocity(transform.position);
                rbVel.y = 0f;
                // Subtracting the horizontal velocity times mass damps sideways sliding on the
                // jack.
                force -= rbVel * hit.rigidbody.mass;
                hit.rigidbody.AddForceAtPosition(force, origin);
            }
        }
    }

    private void UpdateState()
    {
        Mesh currentMesh = meshStates[currentStep];
        filter.sharedMesh = currentMesh;
        currentHeight = currentMesh.bounds.size.y;
    }
}
