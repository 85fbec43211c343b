// Stand-in for chromedriver.exe and chrome.exe, which these machines lack.
// Run with --version, it prints "ChromeDriver <its own file version> (stand-in)" as the real driver does.
// Its file version is set when it is built: stubs/storage.sh adds [assembly: AssemblyFileVersion("...")].
using System;
using System.Diagnostics;
using System.Reflection;

static class ChromeDriverStandIn
{
    static void Main(string[] args)
    {
        if (args.Length > 0 && args[0] == "--version")
        {
            string version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            Console.WriteLine("ChromeDriver " + version + " (stand-in)");
        }
    }
}
