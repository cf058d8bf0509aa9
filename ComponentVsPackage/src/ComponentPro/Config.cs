/*
 * Enumerations for log severity levels and the .NET framework a package targets.
 */
namespace ComponentPro
{
    public enum LogLevel { Info, Warning, Error }
    public enum TargetFramework { Net_2, Net_4, Net_5 }
}
