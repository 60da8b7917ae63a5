// Stand-in for TELDANEX.Raku2.Communication.Entities.Rk2ComClientType (the maker's communication service, not in this repository).
namespace TELDANEX.Raku2.Communication.Entities
{
    /// <summary>
    /// Kind of program a communication client stands for. The callers name one program several ways:
    /// the running MagicDesktop registers (MagicDesktop, MAGICDESKTOP, Viewer or MobileApp, whichever of its
    /// communicators is made first) and is addressed as MagicDesktop or MAGICDESKTOP; a second MagicDesktop
    /// sends as MAGICDESKTOP and is recognised as Viewer; ScanToDesktop sends as ScanToDesktop and is
    /// recognised as Magic.
    /// </summary>
    public enum Rk2ComClientType
    {
        MagicDesktop = 1,
        MAGICDESKTOP = MagicDesktop,
        Viewer = MagicDesktop,
        MobileApp = MagicDesktop,
        ScanToDesktop = 2,
        Magic = ScanToDesktop,
    }
}
