/*
 * Per-body flag, set once chest spawning for a boss or champion begins.
 */
using UnityEngine;

namespace QualaRen.Items.Green
{
    public class PreparationsController : MonoBehaviour
    {
        public bool hasSpawned = false;
    }
}
