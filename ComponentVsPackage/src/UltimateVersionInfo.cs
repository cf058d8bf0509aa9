/// <summary>
/// Constant strings; Version supplies the registered version and the product ID.
/// </summary>
internal class UltimateVersionInfo
{
    public const string Company = "ComponentPro";
    public const string ProductName = "ComponentVsPackage";
    public const string Version = "1.2";
}
