// The launcher's part, and no more: before it starts the game client it hands the client's path
// to LaunchGuard, and starts the client itself only when BeforeLaunch returns true.
using System.Diagnostics;
using PeakyLauncherFix;

static class Program {
    static void Main(string[] args) {
        // args[0] must be the client path; no argument throws IndexOutOfRangeException.
        if (LaunchGuard.BeforeLaunch(args[0])) Process.Start(args[0]);
    }
}
