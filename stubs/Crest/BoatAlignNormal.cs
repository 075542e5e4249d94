// Stand-in for the Crest ocean asset's BoatAlignNormal (named without a namespace by the program): keeps
// a floating object on the water; here it only holds its enabled state.
using UnityEngine;

public class BoatAlignNormal : MonoBehaviour
{
}
