// The host's part, and no more: the stand-in shell window, the sample database as connection "Dev",
// and the module loaded as dbForge Studio loads it.
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Devart.DbForge;
using Devart.Shell;

static class Program
{
    [STAThread]
    static void Main()
    {
        string folder = AppDomain.CurrentDomain.BaseDirectory;
        string file = Path.Combine(Path.GetTempPath(), "InvalidObjectManager.sample.db");
        File.Delete(file);
        ShellWindow window = new ShellWindow();
        window.AddConnection(OracleDataConnection.Create("Dev", file, "SCOTT", File.ReadAllText(Path.Combine(folder, "sample.sql"))));
        ServiceManager.LoadModules(Assembly.LoadFrom(Path.Combine(folder, "InvalidObjectManager.dll")));
        Application.Run(window);
    }
}
