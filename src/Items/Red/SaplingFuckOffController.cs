/*
 * Added to Sapling's cloned construct body; on Start it enables the first hurtbox in the model's
 * HurtBoxGroup, which Sapling's Hooks sets up as the only and main hurtbox.
 */
using RoR2;
using UnityEngine;

namespace QualaRen.Items.Red
{
    public class SaplingFuckOffController : MonoBehaviour
    {
        public ModelLocator modelLocator;

        /// <summary>
        /// Each lookup is checked, so a body without a locator, model or group is left alone;
        /// indexing [0] requires a non-empty hurtBoxes array.
        /// </summary>
        public void Start()
        {
            modelLocator = GetComponent<ModelLocator>();

            if (modelLocator)
            {
                Transform model = modelLocator.modelTransform;

                if (model)
                {
                    HurtBoxGroup hurtboxGroup = model.GetComponent<HurtBoxGroup>();

                    if (hurtboxGroup)
                    {
                        HurtBox mainHurtbox = hurtboxGroup.hurtBoxes[0];

                        if (mainHurtbox) mainHurtbox.enabled = true;
                    }
                }
            }
        }
    }
}
