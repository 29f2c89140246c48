namespace Talrenix.CUP
{
    /// <summary>
    /// MCU firmware families; each name other than None is also the firmware subfolder name.
    /// </summary>
    public enum FirmwareType
    {
        None,
        Unknown,
        Generic,
        ColdfireWhole,
        ColdfireUpgrade,
        RL78G14
    }
}
