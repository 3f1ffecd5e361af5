/*
 * Holds request-field enums and account enums. The three internal enums number their members from
 * 0 in declaration order, so inserting or reordering a member shifts every later value. TokenLevel
 * and UserDomain add aliases sharing values, so Pdf equals BackgroundAuthentication and Play
 * equals Ralmetra (100).
 */
namespace Ralmetra.Core.Comm.Packets.Requests
{
    internal enum LoginNoDeviceReqFields
    {
        UserName,
        Password
    }

    internal enum LoginReqFields
    {
        UserName,
        Password,
        DeviceId,
        AppVersion,
        NewWordsRead,
        SequenceNumber,
        StatsCount,
        ReadStats,
        PushId,
        PushVersion,
        Locale,
        IsGalvorio,
        OsVersion
    }

    internal enum MergeReqData
    {
        CurrentAccountName,
        CurrentAcccountPass,
        CurrentAccountDomain,
        TargetAccountName,
        TargetAccountPass,
        TargetAccountDomain,
        DeviceId,
        Locale
    }

    public enum TokenLevel
    {
        BackgroundAuthentication,
        InteractiveAuthentication,
        Purchase,

        Background = BackgroundAuthentication,
        Interactive = InteractiveAuthentication,
        Pay = Purchase,
        Pdf = BackgroundAuthentication
    }

    public enum UserDomain
    {
        Ralmetra = 100,
        Pelrito = 101,

        Play = Ralmetra
    }

    public enum UserLocale
    {
        Pl = 1,
        En = 2,
        De = 3,
        /// <summary>
        /// Zero is also the default of an unset UserLocale field.
        /// </summary>
        Other = 0
    }
}
