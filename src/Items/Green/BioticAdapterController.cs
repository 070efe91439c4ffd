/*
 * Holds healing banked on one body toward its next Biotic Adapter speed burst.
 */
using UnityEngine;

namespace QualaRen.Items.Green
{
    public class BioticAdapterController : MonoBehaviour
    {
        public float healingStored = 0;
    }
}
