/*
 * xUnit tests that register browsers under the local-machine registry and check how BrowserVersion
 * reads them, how Download.download updates chromedriver.exe, and how ChromeDriverVersion reports
 * a driver's version. Each test gets its own random temp folder as the current directory, and
 * Dispose restores the directory and deletes both registry trees. A test can therefore rely on
 * seeing only the browsers it registered itself. Run lets a test call download() while a message
 * box is expected: a timer reads the box's text and closes it, so the call can return.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

//テストはレジストリと作業フォルダを共有するので並列に走らせない
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Excel暗記システム.Tests
{
  public class DownloadTests : IDisposable
  {
    const string Store = @"SOFTWARE\Clients\StartMenuInternet";
    //tests/run.sh が用意するスタンドイン（ストレージは LATEST_RELEASE_114.0.5735 = 114.0.5735.90）
    static readonly string Chrome = Path.Combine(Environment.GetEnvironmentVariable("STUB_DIR"), "chrome", "chrome.exe"); //114.0.5735.199
    /// <summary>
    /// Registered as Firefox, this file reads as version 79.0, and GetCurrentDriverVersion throws
    /// on its output.
    /// </summary>
    static readonly string Driver79 = Path.Combine(Environment.GetEnvironmentVariable("STUB_DIR"), "driver79.exe"); //79.0
    readonly string previousDirectory = Directory.GetCurrentDirectory();
    readonly string work = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    public DownloadTests()
    {
        Directory.CreateDirectory(work);
        // download writes chromedriver.exe and temp.zip relative to the current directory, so the
        // tests look for both under work.
        Directory.SetCurrentDirectory(work);
    }

    public void Dispose()
    {
        Directory.SetCurrentDirectory(previousDirectory);
        Directory.Delete(work, true);
        // With false, a missing key raises no error. The whole Clients tree is removed, not only
        // StartMenuInternet.
        Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Clients", false);
        Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\WOW6432Node", false);
    }

    static void Register(string store, string name, string exe)
    {
        // Writes three values: the browser name as the default value, the quoted exe as the open
        // command, and "exe,0" as the icon. BrowsersAreReadFromTheRegistry expects Path to come
        // back without those quotes.
        using (var key = Registry.LocalMachine.CreateSubKey(store + @"\" + name))
        {
            key.SetValue(null, name);
            key.CreateSubKey(@"shell\open\command").SetValue(null, "\"" + exe + "\"");
            key.CreateSubKey("DefaultIcon").SetValue(null, exe + ",0");
        }
    }

    //download() を実行し、表示された MessageBox の本文を読んで閉じる（表示されなければ null）
    static string Run(Download download)
    {
        string text = null;
        // A Windows Forms timer ticks on the UI thread. The modal box pumps messages while
        // download() blocks, so the tick can still run.
        using (var timer = new Timer { Interval = 200 })
        {
            timer.Tick += (sender, e) =>
            {
                // If no form is open yet, the timer waits for the next tick. If download shows no
                // box at all, text stays null.
                if (Application.OpenForms.Count == 0) return;
                Form box = Application.OpenForms[0];
                // This reflection throws if the form type has no msgbox_text field.
                text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                box.Close();
            };
            timer.Start();
            download.download();
        }
        return text;
    }

    [Fact]
    public void BrowsersAreReadFromTheRegistry()
    {
        Register(Store, "Google Chrome", Chrome);
        Register(Store, "Mozilla Firefox", Driver79);

        var browsers = BrowserVersion.GetBrowserInfos().Select(b => b.Name + "|" + b.Path + "|" + b.IconPath + "|" + b.Version);
        // The result is sorted because the test assumes no registry enumeration order.
        Assert.Equal(new[] { "Google Chrome|" + Chrome + "|" + Chrome + ",0|114.0.5735.199", "Mozilla Firefox|" + Driver79 + "|" + Driver79 + ",0|79.0" }, browsers.OrderBy(b => b));
        Assert.Equal(Chrome, BrowserVersion.GetBrowserInfo(BrowserVersion.BrowserName.Chrome).Path);
        Assert.Null(BrowserVersion.GetBrowserInfo(BrowserVersion.BrowserName.IE));
    }

    [Fact]
    public void Wow6432NodeIsReadInsteadOfTheOtherKey()
    {
        Register(@"SOFTWARE\WOW6432Node\Clients\StartMenuInternet", "Google Chrome", Chrome);
        Register(Store, "Mozilla Firefox", Driver79);

        // Once the WOW6432Node key exists, the Firefox entry under Store is not listed.
        Assert.Equal(new[] { "Google Chrome" }, BrowserVersion.GetBrowserInfos().Select(b => b.Name));
    }

    [Fact]
    public void DownloadUpdatesTheDriver()
    {
        Register(Store, "Google Chrome", Chrome);
        var download = new Download();

        string message = Run(download);
        Assert.Equal("114.0.5735.90", ChromeDriverVersion.GetCurrentDriverVersion(Path.Combine(work, "chromedriver.exe")));
        Assert.False(File.Exists(Path.Combine(work, "temp.zip")));
        Assert.Contains("Chromeブラウザ のバージョン: 114.0.5735.199", message);
        Assert.Contains("今までの ChromeDriver のバージョン: 0.0", message);
        Assert.Contains("現在の ChromeDriver のバージョン: 114.0.5735.90", message);
        Assert.Equal(1, download.online);
        Assert.Equal(1, download.chromebrowser);
    }

    [Fact]
    public void DownloadLeavesAnUpToDateDriver()
    {
        Register(Store, "Google Chrome", Chrome);
        // The first run installs the driver. The second run should find it current, print to the
        // console and show no box.
        Run(new Download());
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);

        Assert.Null(Run(new Download()));
        Console.SetOut(console);
        Assert.Contains("ChromeDriverは最新です。", output.ToString());
    }

    [Fact]
    public void DownloadStopsWithoutChrome()
    {
        Register(Store, "Mozilla Firefox", Driver79);
        var download = new Download();

        // This calls download() directly, not through Run, so any box shown here would block the
        // test.
        download.download();
        Assert.Equal(0, download.chromebrowser);
        Assert.False(File.Exists(Path.Combine(work, "chromedriver.exe")));
    }

    [Fact]
    public void CurrentDriverVersionIsZeroWhenMissingAndThrowsOnAnotherFormat()
    {
        // A missing file gives "0.0", which is the previous version shown in
        // DownloadUpdatesTheDriver's message.
        Assert.Equal("0.0", ChromeDriverVersion.GetCurrentDriverVersion(Path.Combine(work, "chromedriver.exe")));
        Assert.Throws<Exception>(() => ChromeDriverVersion.GetCurrentDriverVersion(Driver79));
    }
  }
}
