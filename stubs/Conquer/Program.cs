// Stand-in for the game client (Conquer.exe), which is not in this repo: it writes ini/GUI.ini
// into its working folder as it starts, then shows one main window titled with its argument and
// its PEAKY_UI_LANGUAGE value until that window is closed.
using System;
using System.IO;
using System.Windows.Forms;

static class Program {
    [STAThread]
    static void Main(string[] args) {
        Directory.CreateDirectory("ini");
        File.WriteAllText(Path.Combine("ini", "GUI.ini"), "[GUI]\r\n");
        Application.Run(new Form {
            Text = string.Join(" ", args) + " | " + Environment.GetEnvironmentVariable("PEAKY_UI_LANGUAGE")
        });
    }
}
