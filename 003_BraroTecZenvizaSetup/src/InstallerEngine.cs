using System.IO.Compression;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace BraroTec.Zenviza.Setup
{
    /// <summary>
    /// Exists and DesktopShortcutExists decide the shortcut choice in silent runs.
    /// </summary>
    internal sealed class ExistingInstallationInfo
    {
        internal bool Exists;
        internal string InstallDirectory;
        internal string DisplayVersion;
        internal long ReleaseSequence;
        internal string InstallerLanguage;
        internal string InstallScope;
        internal string UninstallExecutable;
        internal bool DesktopShortcutExists;
    }

    /// <summary>
    /// Silent runs started by Program never leave InstallDirectory empty.
    /// </summary>
    internal sealed class InstallOptions
    {
        internal bool CreateDesktopShortcut;
        internal bool LaunchAfterInstall;
        internal bool Silent;
        internal string UiLanguage;
        internal string InstallDirectory;
        internal InstallOperationMode OperationMode;
    }
}
