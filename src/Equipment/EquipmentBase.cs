using BepInEx.Configuration;

namespace QualaRen.Equipment
{
    /// <summary>
    /// Shared base for the mod's equipment: Main binds an enable toggle per EquipmentName and calls
    /// Init on the enabled ones.
    /// </summary>
    public abstract class EquipmentBase
    {
        public abstract string EquipmentName { get; }

        public abstract void Init(ConfigFile config);
    }
}
