/*
 * Describes a device's identity, axis limits and optional features as an immutable struct,
 * alongside an enum of device families.
 */
namespace ASX_Config.Models
{
    public struct ASXInfo
    {
        public readonly ASXType Type;
        public readonly string Model;
        public readonly string Platform;
        public readonly string Version;
        public readonly string Date;
        public readonly string Serial;
        public readonly int XLimit;
        public readonly int YLimit;
        public readonly int ZLimit;
        public readonly bool HasDualRinse;
        public readonly bool HasSampleAvoidance;

        /// <summary>
        /// Sets only the type. Strings become empty rather than null, limits become zero and both
        /// feature flags become false, so readers need no null checks.
        /// </summary>
        public ASXInfo(ASXType type)
        {
            Type = type;
            Model = string.Empty;
            Platform = string.Empty;
            Version = string.Empty;
            Date = string.Empty;
            Serial = string.Empty;
            XLimit = 0;
            YLimit = 0;
            ZLimit = 0;
            HasDualRinse = false;
            HasSampleAvoidance = false;
        }
        /// <summary>
        /// Copies every argument as given, with no range or null checks.
        /// </summary>
        public ASXInfo(ASXType type, string model, string platform, string version, string date, string serial, int xLimit, int yLimit, int zLimit, bool hasDualRinse, bool hasSampleAvoidance)
        {
            Type = type;
            Model = model;
            Platform = platform;
            Version = version;
            Date = date;
            Serial = serial;
            XLimit = xLimit;
            YLimit = yLimit;
            ZLimit = zLimit;
            HasDualRinse = hasDualRinse;
            HasSampleAvoidance = hasSampleAvoidance;
        }
    }

    public enum ASXType
    {
        /// <summary>
        /// Listed first, so it is value 0, which is the Type of a default ASXInfo.
        /// </summary>
        Unsupported,
        ASX560,
        ASX7x00
    }
}
