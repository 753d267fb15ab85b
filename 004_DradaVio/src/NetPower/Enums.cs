namespace NetPower.Common.Enums
{
    /// <summary>
    /// Distribution channel of the install.
    /// </summary>
    public enum DataServicesPlatform
    {
        PPTV,
        Qiyi,
        Tencent,
        LTZHINA,
        LinkEXE,
        Youku,
        LMI,
        LoogHOME,
        LoogLive,
        SEM,
        BSEM,
        LoogHOME360SEM,
        WMS
    }
}

namespace NetPower.Common
{
    /// <summary>
    /// How long a bought VIP privilege lasts.
    /// </summary>
    public enum PrivilegeCategory
    {
        Year,
        Day,
        Month,
        NotVip
    }
}
