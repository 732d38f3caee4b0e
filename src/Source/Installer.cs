/*
 * Installs the program for the current user: it reads command-line switches, resolves a target
 * folder, and asks for confirmation unless silent. It then unpacks three embedded files plus a
 * marker file and a Spanish readme, and optionally adds shortcuts and an uninstall entry in the
 * registry. The shortcuts and the registry entry point at the unpacked files, so they must come
 * after extraction. Any exception in those steps is reported in a message box unless silent, and
 * sets exit code 1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using Microsoft.Win32;

internal static class BrivelinNailsSetup
{
    /// <summary>
    /// Marker file written into the install folder with a fixed ASCII value; this code only writes
    /// it and never reads it back.
    /// </summary>
    private const string MarkerName = ".brivelin-nails-install";
    private const string MarkerValue = "BRIVELIN-NAILS-WINDOWS-INSTALL-V1";
    /// <summary>
    /// Opened under HKEY_CURRENT_USER by RegisterUninstaller, so the entry appears only for the
    /// installing user.
    /// </summary>
    private const string RegistryPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\BrivelinNails";
    private const string IconName = "BrivelinNails-v2.ico";

    [STAThread]
    private static void Main(string[] args)
    {
        // Flags must match a whole argument, ignoring case, so "/silent" counts but "/SILENT=1"
        // does not.
        bool silent = HasArgument(args, "/SILENT");
        bool skipShortcuts = HasArgument(args, "/NOSHORTCUTS");
        bool skipRegistry = HasArgument(args, "/NOREGISTRY");
        // Empty when "/TESTDIR=" is absent, which makes GetInstallDirectory use the default
        // folder.
        string testDirectory = ReadArgumentValue(args, "/TESTDIR=");
        // Resolved before the confirmation dialog, so an invalid test folder throws before
        // anything is shown or written.
        string installDirectory = GetInstallDirectory(testDirectory);

        if (!silent)
        {
            System.Windows.Forms.DialogResult confirm = System.Windows.Forms.MessageBox.Show(
                "Brivelin Nails se instalará en este PC.\n\nSe creará un acceso directo y un desinstalador dentro de la carpeta del programa.",
                "Instalar Brivelin Nails",
                System.Windows.Forms.MessageBoxButtons.OKCancel,
                System.Windows.Forms.MessageBoxIcon.Information);
            // Cancelling or closing the dialog returns before any file is written, leaving exit
            // code 0.
            if (confirm != System.Windows.Forms.DialogResult.OK) return;
        }

        try
        {
            // CreateDirectory does nothing when the folder exists, and ExtractResource truncates
            // existing files, so running again overwrites the previous install in place.
            Directory.CreateDirectory(installDirectory);
            ExtractResource("BrivelinNails.exe", Path.Combine(installDirectory, "Brivelin Nails.exe"));
            ExtractResource("Uninstall.exe", Path.Combine(installDirectory, "Uninstall Brivelin Nails.exe"));
            ExtractResource(IconName, Path.Combine(installDirectory, IconName));
            File.WriteAllText(Path.Combine(installDirectory, MarkerName), MarkerValue, Encoding.ASCII);
            File.WriteAllText(Path.Combine(installDirectory, "LEEME - DESINSTALAR.txt"),
                "DESINSTALAR BRIVELIN NAILS\r\n\r\nEjecuta: Uninstall Brivelin Nails.exe\r\n\r\n" +
                "También puedes abrir Configuración de Windows > Aplicaciones > Aplicaciones instaladas > Brivelin Nails > Desinstalar.\r\n" +
                "Tus reservas permanecen en la web y no se eliminan.\r\n", Encoding.UTF8);

            // Both steps reference paths extracted above.
            if (!skipShortcuts) CreateShortcuts(installDirectory);
            if (!skipRegistry) RegisterUninstaller(installDirectory);

            if (!silent)
            {
                System.Windows.Forms.DialogResult open = System.Windows.Forms.MessageBox.Show(
                    "Brivelin Nails se instaló correctamente.\n\n¿Deseas abrir la aplicación ahora?",
                    "Brivelin Nails",
                    System.Windows.Forms.MessageBoxButtons.YesNo,
                    System.Windows.Forms.MessageBoxIcon.Information);
                if (open == System.Windows.Forms.DialogResult.Yes)
                {
                    Process.Start(Path.Combine(installDirectory, "Brivelin Nails.exe"));
                }
            }
        }
        catch (Exception exception)
        {
            if (!silent)
            {
                System.Windows.Forms.MessageBox.Show(
                    "No se pudo instalar Brivelin Nails.\n\n" + exception.Message,
                    "Brivelin Nails",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
            }
            // Files already written before the failure are left in place.
            Environment.ExitCode = 1;
        }
    }

    /// <summary>
    /// Example: "/TESTDIR=C:\tmp\Brivelin Nails Test 1" becomes a full path whose last segment
    /// starts with the required prefix, so it is accepted. "C:\tmp\Other" throws instead. A
    /// relative value is resolved against the current directory.
    /// </summary>
    private static string GetInstallDirectory(string testDirectory)
    {
        if (!string.IsNullOrEmpty(testDirectory))
        {
            string fullPath = Path.GetFullPath(testDirectory);
            string name = new DirectoryInfo(fullPath).Name;
            if (!name.StartsWith("Brivelin Nails Test", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("La carpeta de prueba no es válida.");
            }
            return fullPath;
        }

        string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        return Path.Combine(localAppData, "Programs", "Brivelin Nails");
    }

    /// <summary>
    /// The resource name must match the manifest name exactly, and a missing one throws with that
    /// name. FileShare.None means a destination that is open elsewhere, such as a running copy of
    /// the program, makes the open fail and aborts the install.
    /// </summary>
    private static void ExtractResource(string resourceName, string destination)
    {
        Assembly assembly = Assembly.GetExecutingAssembly();
        using (Stream input = assembly.GetManifestResourceStream(resourceName))
        {
            if (input == null) throw new InvalidOperationException("Falta el recurso " + resourceName + ".");
            using (FileStream output = new FileStream(destination, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                input.CopyTo(output);
            }
        }
    }

    /// <summary>
    /// Creates three shortcuts for the current user: one on the desktop, and a launcher and an
    /// uninstaller link in a Start Menu subfolder. The uninstaller link takes its icon from its own
    /// executable.
    /// </summary>
    private static void CreateShortcuts(string installDirectory)
    {
        string targetPath = Path.Combine(installDirectory, "Brivelin Nails.exe");
        string uninstallerPath = Path.Combine(installDirectory, "Uninstall Brivelin Nails.exe");
        string desktopShortcut = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Brivelin Nails.lnk");
        string startMenuDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "Brivelin Nails");
        Directory.CreateDirectory(startMenuDirectory);
        string iconPath = Path.Combine(installDirectory, IconName);

        CreateShortcut(desktopShortcut, targetPath, installDirectory, "Agenda de citas Brivelin Nails", iconPath);
        CreateShortcut(Path.Combine(startMenuDirectory, "Brivelin Nails.lnk"), targetPath, installDirectory, "Agenda de citas Brivelin Nails", iconPath);
        CreateShortcut(Path.Combine(startMenuDirectory, "Desinstalar Brivelin Nails.lnk"), uninstallerPath, installDirectory, "Desinstalar Brivelin Nails", uninstallerPath);
    }

    private static void CreateShortcut(string shortcutPath, string targetPath, string workingDirectory, string description, string iconPath)
    {
        // Uses the WScript.Shell COM object through late binding. A new instance is created for
        // every shortcut.
        Type shellType = Type.GetTypeFromProgID("WScript.Shell");
        dynamic shell = Activator.CreateInstance(shellType);
        dynamic shortcut = shell.CreateShortcut(shortcutPath);
        shortcut.TargetPath = targetPath;
        shortcut.WorkingDirectory = workingDirectory;
        shortcut.Description = description;
        // ",0" selects the first icon in the file.
        shortcut.IconLocation = iconPath + ",0";
        shortcut.Save();
    }

    private static void RegisterUninstaller(string installDirectory)
    {
        // CreateSubKey opens the key if it already exists, so reinstalling overwrites these
        // values.
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryPath))
        {
            string uninstallPath = Path.Combine(installDirectory, "Uninstall Brivelin Nails.exe");
            key.SetValue("DisplayName", "Brivelin Nails");
            key.SetValue("DisplayVersion", "2.0.0");
            key.SetValue("Publisher", "Brivelin Nails");
            key.SetValue("InstallLocation", installDirectory);
            key.SetValue("DisplayIcon", Path.Combine(installDirectory, IconName) + ",0");
            // Quoted because the install path contains spaces.
            key.SetValue("UninstallString", "\"" + uninstallPath + "\"");
            // DWORD 1 for NoModify and NoRepair leaves only Uninstall offered for this entry.
            key.SetValue("NoModify", 1, RegistryValueKind.DWord);
            key.SetValue("NoRepair", 1, RegistryValueKind.DWord);
        }
    }

    private static bool HasArgument(string[] args, string argument)
    {
        foreach (string item in args)
        {
            if (string.Equals(item, argument, StringComparison.OrdinalIgnoreCase)) return true;
        }
        return false;
    }

    /// <summary>
    /// The first matching argument wins, and surrounding quotes are trimmed. For example,
    /// "/TESTDIR=\"C:\x\"" yields C:\x. Returns an empty string when no argument matches.
    /// </summary>
    private static string ReadArgumentValue(string[] args, string prefix)
    {
        foreach (string item in args)
        {
            if (item.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                return item.Substring(prefix.Length).Trim('"');
            }
        }
        return string.Empty;
    }
}
