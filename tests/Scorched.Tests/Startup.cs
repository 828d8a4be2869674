using System.Runtime.CompilerServices;

namespace Scorched.Tests
{
    internal static class Startup
    {
        // Each Host.Game.Start is a new process's start: the game's statics go back to these.
        [ModuleInitializer]
        internal static void CaptureStatics() { Host.Game.CaptureStatics(); }
    }
}
