/*
 * Uninstalls the app from the folder that holds this executable, after a marker file shows that
 * the folder is an install. Main asks the user to confirm unless /SILENT is passed. It then
 * removes the shortcuts and the per-user uninstall registry key, and deletes the folder: directly
 * when not on Windows, or on Windows through a delayed cmd.exe process, because the running
 * executable cannot delete itself. Any exception becomes an error box, unless silent, and exit
 * code 1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using Microsoft.Win32;

internal static class BrivelinNailsUninstaller
{
    private const string MarkerName = ".brivelin-nails-install";
    private const string MarkerValue = "BRIVELIN-NAILS-WINDOWS-INSTALL-V1";
    private const string RegistryPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\BrivelinNails";

    [STAThread]
    private static void Main(string[] args)
    {
        // Matching ignores case, so /silent also counts; silent mode hides every dialog, including
        // the error box.
        bool silent = Array.Exists(args, item => string.Equals(item, "/SILENT", StringComparison.OrdinalIgnoreCase));
        string installDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        bool onWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

        try
        {
            string markerPath = Path.Combine(installDirectory, MarkerName);
            // The file text must equal the marker value exactly, so a trailing newline makes the
            // check fail and nothing is removed.
            if (!File.Exists(markerPath) || File.ReadAllText(markerPath, Encoding.ASCII) != MarkerValue)
            {
                throw new InvalidOperationException("Esta carpeta no contiene una instalación de Brivelin Nails.");
            }

            if (!silent)
            {
                System.Windows.Forms.DialogResult confirm = System.Windows.Forms.MessageBox.Show(
                    "Brivelin Nails se desinstalará de este PC.\n\nTus reservas permanecen en la web y no se eliminan.",
                    "Desinstalar Brivelin Nails",
                    System.Windows.Forms.MessageBoxButtons.OKCancel,
                    System.Windows.Forms.MessageBoxIcon.Question);
                // Cancel, or closing the box, returns with exit code 0 and nothing touched.
                if (confirm != System.Windows.Forms.DialogResult.OK) return;
            }

            RemoveShortcuts();
            // Passing false means a missing key is not an error, so a second run does not fail at
            // this step.
            Registry.CurrentUser.DeleteSubKey(RegistryPath, false);
            if (!onWindows) Directory.Delete(installDirectory, true);

            if (!silent)
            {
                System.Windows.Forms.MessageBox.Show(
                    "Brivelin Nails se desinstaló correctamente.",
                    "Brivelin Nails",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Information);
            }
            if (onWindows) RemoveAfterExit(installDirectory);
        }
        catch (Exception exception)
        {
            if (!silent)
            {
                System.Windows.Forms.MessageBox.Show(
                    "No se pudo desinstalar Brivelin Nails.\n\n" + exception.Message,
                    "Brivelin Nails",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
            }
            Environment.ExitCode = 1;
        }
    }

    private static void RemoveShortcuts()
    {
        string startMenuDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "Brivelin Nails");
        DeleteFile(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Brivelin Nails.lnk"));
        DeleteFile(Path.Combine(startMenuDirectory, "Brivelin Nails.lnk"));
        DeleteFile(Path.Combine(startMenuDirectory, "Desinstalar Brivelin Nails.lnk"));
        // The folder goes only when empty, so any other entries in it are kept.
        if (Directory.Exists(startMenuDirectory) && Directory.GetFileSystemEntries(startMenuDirectory).Length == 0)
        {
            Directory.Delete(startMenuDirectory);
        }
    }

    private static void DeleteFile(string path)
    {
        if (File.Exists(path)) File.Delete(path);
    }

    private static void RemoveAfterExit(string installDirectory)
    {
        // Windows keeps the running uninstaller's file open: cmd.exe, outside the folder, removes it once this process has exited.
        ProcessStartInfo cleanup = new ProcessStartInfo("cmd.exe",
            "/c ping -n 3 localhost > nul & rmdir /s /q \"" + installDirectory + "\"");
        // Starting cmd.exe in the temp folder keeps it from holding the install folder as its
        // current directory, which would block rmdir.
        cleanup.WorkingDirectory = Path.GetTempPath();
        cleanup.UseShellExecute = false;
        cleanup.CreateNoWindow = true;
        Process.Start(cleanup);
    }
}
