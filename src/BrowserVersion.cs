/*
 * Reads the browsers registered under the machine's StartMenuInternet registry key and returns
 * each one's display name, executable path, icon path and file version. GetBrowserInfos walks
 * every subkey and reads three default values: the subkey's own value, its shell\open\command
 * subkey and its DefaultIcon subkey. Surrounding quotes are removed from the two paths with
 * StripQuotes. GetBrowserInfo maps an enum value to a search word and returns the first entry
 * whose name contains it, so each call reads the registry again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Excel暗記システム
{
  /// <summary>
  /// ブラウザのバージョンを管理するクラス
  /// </summary>
  public class BrowserVersion
  {
    /// <summary>
    /// 指定した名前のブラウザ情報を取得
    /// </summary>
    /// <param name="name">ブラウザ名</param>
    /// <returns>ブラウザ情報</returns>
    public static BrowserInfo GetBrowserInfo(BrowserName name)
    {
        string browser = "";
        // The enum value becomes a substring to look for, not an exact name; for example, Chrome
        // matches any display name containing "Chrome".
        switch (name)
        {
            case BrowserName.Firefox: browser = "Firefox"; break;
            case BrowserName.Chrome: browser = "Chrome"; break;
            case BrowserName.IE: browser = "Internet Explorer"; break;
        }
        // Entries without a name are skipped, and null comes back when nothing matches. For a
        // value outside the three cases, browser stays empty and the first named entry matches.
        return GetBrowserInfos().FirstOrDefault(i => i.Name != null && i.Name.Contains(browser));
    }

    /// <summary>
    /// レジストリ〜愚直にブラウザ情報を取得する（再帰ゴリ押し避け）
    /// Google Chrome and Chromium Driver: Automated Testing and More
    /// https://sites.google.com/chromium.org/driver/getting-started
    /// ChromeDriver - WebDriver for Chrome
    ///  https://chromedriver.chromium.org/
    /// ChromeDriver
    ///  https://chromedriver.chromium.org/downloads
    /// Chrome 89.0.4389.23 Beta/Stable Channel Update for Desktop
    ///  https://chromereleases.googleblog.com/2021/02/chrome-890438923-betastable-channel.html
    /// </summary>
    /// <returns>ブラウザ情報のリスト</returns>
    public static List<BrowserInfo> GetBrowserInfos()
    {
        // The 32-bit view under WOW6432Node is tried first, and the native key only when that view
        // is absent.
        var startMenuInternetReg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Clients\StartMenuInternet");
        if (startMenuInternetReg == null)
        {
            startMenuInternetReg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Clients\StartMenuInternet");
        }
        var subKeys = startMenuInternetReg.GetSubKeyNames();
        var browsers = new List<BrowserInfo>();
        for (int i = 0; i < subKeys.Length; i++)
        {
            var browser = new BrowserInfo();
            var regKey = startMenuInternetReg.OpenSubKey(subKeys[i]);
            // Passing null as the value name reads the key's default value, which holds the
            // display name.
            browser.Name = (string)regKey.GetValue(null); //ブラウザの名前
            var subKeyReg = regKey.OpenSubKey(@"shell\open\command"); //`shell\open\command` 以下に実行パスがある
            // Quotes are removed only when they wrap the whole value, so a quoted path followed by
            // arguments keeps its quotes.
            browser.Path = subKeyReg.GetValue(null).ToString().StripQuotes();  //コマンド名
            var iconReg = regKey.OpenSubKey("DefaultIcon"); //`DefaultIcon` 以下にアイコンパスがある
            browser.IconPath = iconReg.GetValue(null).ToString().StripQuotes();  //アイコンパス
            iconReg.Close();
            subKeyReg.Close();
            regKey.Close();
            browsers.Add(browser); //リストに追加

            if (browser.Path != null)
            {
                // The version comes from the executable's file version resource, and
                // GetLatestDriverVersion later uses it to pick a driver release.
                browser.Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(browser.Path).FileVersion;
            }
            else
            {
                browser.Version = "unknown";
            }
        }
        startMenuInternetReg.Close();
        return browsers;
    }

    /// <summary>
    /// ブラウザー情報クラス
    /// </summary>
    public class BrowserInfo
    {
        /// <summary>
        /// ブラウザ名
        /// </summary>
        public string Name { get; set; } = null;

        /// <summary>
        /// ブラウジング起動パス
        /// </summary>
        public string Path { get; set; } = null;

        /// <summary>
        /// アイコンパス
        /// </summary>
        public string IconPath { get; set; } = null;

        /// <summary>
        /// バージョン
        /// </summary>
        public string Version { get; set; } = null;
    }

    /// <summary>
    /// ブラウザ名Enum
    /// </summary>
    public enum BrowserName
    {
      Firefox,
      Chrome,
      IE
    }
  }

  /// <summary>
  /// Extensions by .NET
  /// </summary>
  static class Extensions
  {
    /// <summary>
    /// ダブルクォート除去用メソッド
    /// </summary>
    internal static string StripQuotes(this string s)
    {
      // Both ends must be quotes, so "\"C:\a.exe\"" becomes C:\a.exe while a value quoted at one
      // end only is returned unchanged.
      if (s.EndsWith("\"") && s.StartsWith("\""))
      {
        return s.Substring(1, s.Length - 2);
      }
      return s;
    }
  }
}
