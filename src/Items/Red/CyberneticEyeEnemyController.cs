/*
 * Holds one enemy's current percent chance to be hit by the laser.
 */
using UnityEngine;

namespace QualaRen.Items.Red
{
    public class CyberneticEyeEnemyController: MonoBehaviour
    {
        public float chance = 1f;
    }
}
