/*
 * Runs every VFX setup once, from Main.Awake after the asset bundle is loaded; Soulstealer reads a
 * texture from that bundle.
 */
namespace QualaRen.VFX
{
    public static class Start
    {
        public static void Init()
        {
            // call all the stuff

            Axe.Init();
            BottleOpener.Init();
            BoxOfLight.Init();
            CyberneticEye.Init();
            DropOfSun.Init();
            PartyInvitation.Init();
            Preparations.Init();
            Sapling.Init();
            SelfDestructionDevice.Init();
            Soulstealer.Init();
        }
    }
}
