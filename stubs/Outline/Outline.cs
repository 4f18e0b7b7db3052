// Stand-in for the Outline asset's component (the asset is not in the project): it only holds its enabled state, as nothing is drawn here.
using UnityEngine;

public class Outline : MonoBehaviour
{
}
