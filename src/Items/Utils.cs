using RoR2;
using UnityEngine;

namespace QualaRen.Items
{
    /// <summary>
    /// Helpers shared by items that react to interactions.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Checks if the interactable is actually something you interact with, not pickups or password panels etc.
        /// </summary>
        public static bool IsActualInteractable(GameObject interactable)
        {
            if (!interactable)
            {
                return false;
            }
            
            // An InteractionProcFilter has the final say, even on objects the checks below would
            // reject.
            var procFilter = interactable.GetComponent<InteractionProcFilter>();
            if (procFilter)
            {
                return procFilter.shouldAllowOnInteractionBeginProc;
            }
            
            // interactables that are for sure not valid
            if (interactable.GetComponent<GenericPickupController>())
            {
                return false;
            }

            if (interactable.GetComponent<VehicleSeat>())
            {
                return false;
            }
            
            if (interactable.GetComponent<NetworkUIPromptController>())
            {
                return false;
            }
            
            // Anything without a filter and not one of the excluded components counts as a real
            // interactable.
            return true;
        }
    }
}
