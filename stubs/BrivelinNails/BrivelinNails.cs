// Stands in for the Brivelin Nails agenda app, whose code is not part of this project:
// the setup installs it as "Brivelin Nails.exe" and offers to open it; it shows an empty window.
using System;
using System.Windows.Forms;

internal static class BrivelinNailsApp
{
    [STAThread]
    private static void Main()
    {
        using (Form form = new Form())
        {
            form.Text = "Brivelin Nails";
            Application.Run(form);
        }
    }
}
