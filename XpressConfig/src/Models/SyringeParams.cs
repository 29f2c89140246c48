namespace XpressConfig.Models
{
    /// <summary>
    /// The syringe settings file's values. A struct: SyringeSettingsData assigns its fields in place.
    /// </summary>
    public struct SyringeParams
    {
        public int Address;
        public decimal SyringeSize_mcl;
        public decimal PlungerResolution;
        public decimal LoopVolume;
        public decimal TotalPullVolume;
        public decimal SyringeSpeed;
        public decimal RinseVolume;
        public string Solution;
    }
}
