/*
 * Six distinct edition values; three alias names reuse values 0, 1 and 2.
 */
namespace Common.Library
{
    public enum ProductType
    {
        Domestic=0,
        FCPA=1,
        Global=2,
        FUJ=Domestic,
        TELDANEX=FCPA,
        TELDANEX_EMBEDDED=Global,
        FREE=3,
        Depolypend=4,
        IB=5,
    }
}
