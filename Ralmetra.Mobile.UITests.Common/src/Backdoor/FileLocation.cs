/*
 * Builds device file paths by formatting a package or bundle name and a file name into an Android
 * or iOS template; the backdoor variants always use app_bd.json as the file name.
 */
namespace Ralmetra.Mobile.UITests.Common.Backdoor;

public static class FileLocation
{
    public const string AppiumBackdoor = "app_bd.json";

    /// <summary>
    /// Example: package "p" and file "r.txt" give "/sdcard/Android/data/p/files/r.txt".
    /// </summary>
    private const string AndroidBackdoorFilePathFmt = "/sdcard/Android/data/{0}/files/{1}";
    private const string IosBackdoorFilePathFmt = "@{0}:data/Documents/{1}";

    public static string GetDroidBackdoorLocation(string packageName) =>
        string.Format(AndroidBackdoorFilePathFmt, packageName, AppiumBackdoor);
    public static string GetDroidResultFileLocation(string packageName, string fileName) =>
        string.Format(AndroidBackdoorFilePathFmt, packageName, fileName);

    public static string GetIosBackdoorFileLocation(string appBundle) =>
        string.Format(IosBackdoorFilePathFmt, appBundle, AppiumBackdoor);
    public static string GetIosResultFileLocation(string packageName, string fileName) =>
        string.Format(IosBackdoorFilePathFmt, packageName, fileName);
}
