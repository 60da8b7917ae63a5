namespace Common.Library
{
    public enum ImportSourceTypeEnum
    {
        File = 0,
        Material = 1
    }
}
