/*
 * Works out which ChromeDriver release matches an installed Chrome and where to fetch it.
 * GetLatestDriverVersion asks the storage service for the newest release of a Chrome build, and
 * BuildChromeDriverURL turns that release into the zip's download address. GetCurrentDriverVersion
 * runs the local driver with --version to read what is installed. The storage base address can be
 * replaced through the CHROMEDRIVER_STORAGE_URL environment variable, which is read once when the
 * class is first used.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Net;

namespace Excel暗記システム
{
  public class ChromeDriverVersion
  {
    static string _StorageURL = Environment.GetEnvironmentVariable("CHROMEDRIVER_STORAGE_URL") ?? "https://chromedriver.storage.googleapis.com";
    static string _DriverFileName = "chromedriver_win32.zip";

    /// <summary>
    /// 指定されたChromeのバージョンから、対応するChrome Driverの最新バージョンを取得
    /// </summary>
    /// <param name="chromeVersion">Chromeブラウザのバージョン</param>
    /// <returns>ドライバーの最新バージョン</returns>
    public static string GetLatestDriverVersion(string chromeVersion)
    {
        //最後の.で区切って、その前を取り出す
        string versionWithoutPatch = chromeVersion.Substring(0, chromeVersion.LastIndexOf('.'));
        //LATEST_RELEASE_先頭は大文字
        string url = _StorageURL + "/LATEST_RELEASE_" + versionWithoutPatch;
        // The last dot component is dropped before the request, so Chrome 71.0.3640.0 asks for
        // LATEST_RELEASE_71.0.3640.
        using (var client = new WebClient())
        {
            // The response body is returned as is and later compared with the local version and
            // used in the download path.
            return client.DownloadString(url);
            //(e.g. 71.0.3640.0) x.x.Build.Patch
        }
    }

    /// <summary>
    /// Ddownload用のドライバーURLを生成
    /// </summary>
    public static string BuildChromeDriverURL(string driverVersion)
    {
        // For release 71.0.3640.0 this gives the base address followed by
        // /71.0.3640.0/chromedriver_win32.zip.
        return _StorageURL + "/" + driverVersion + "/" + _DriverFileName;
    }

    /// <summary>
    /// Chrome Driver (.exe) を実行して、現在のバージョンを取得
    /// </summary>
    /// <param name="driverPath">Chrome Driver のフルパス</param>
    /// <returns>バージョン x.x.Build.PatchまたはX.x.Build</returns>
    public static string GetCurrentDriverVersion(string driverPath)
    {
        if (!File.Exists(driverPath))
        {
            // A missing file is reported as 0.0, and Download treats that value as no driver
            // installed.
            return "0.0";
        }

        System.Diagnostics.ProcessStartInfo psi =
            new System.Diagnostics.ProcessStartInfo(Path.GetFullPath(driverPath), "--version");
        // Shell execution must be off for standard output to be redirected.
        psi.UseShellExecute = false;
        //出力を取得
        psi.RedirectStandardOutput = true;
        System.Diagnostics.Process p = System.Diagnostics.Process.Start(psi);

        //出力を取得
        string resultDriverVersion = p.StandardOutput.ReadToEnd();
        // All output is read before waiting, so the child cannot block on a full output pipe while
        // this process waits for it to exit.
        p.WaitForExit();
        p.Close();

        System.Text.RegularExpressions.Regex regex =
            new System.Text.RegularExpressions.Regex("\\d+(\\.\\d+){2,3}");

        // The first run of three or four dot-separated numbers is taken, so 79.0.3945.36 is found
        // even when a hash follows it.
        if (regex.IsMatch(resultDriverVersion))
        {
            return regex.Match(resultDriverVersion).Value;
        }

        //バージョン２から４桁の数字列形式でない
        //4桁の数字列形式でないと比較出来ないので「v79.0.3945.36 (05e37975c7e3-refs/branch-heads/3945@{#525}) 79.0.3945.36」のように
        //バージョンが２桁表記のものや、HASH値が末尾のものは扱わない（通常は対応出来てるし）
        throw new Exception("Chrome Driver Version \"" + resultDriverVersion + "\" is not supported format.");
    }
  }
}
