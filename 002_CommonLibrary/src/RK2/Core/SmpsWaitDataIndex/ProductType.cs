namespace Common.Library
{
    public enum ProductType
    {
        Domestic=0,
        FCPA=1,
        Global=2,
    }
}
