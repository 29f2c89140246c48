namespace Talrenix.CUP
{
    /// <summary>
    /// A part of a package file: empty sections are left out on save and report disabled.
    /// </summary>
    public interface IFileSection
    {
        bool Enabled { get; set; }
        bool IsEmpty { get; }
    }
}
