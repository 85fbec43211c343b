/*
 * Compares the chromedriver.exe in the working directory with the newest driver release for the
 * installed Chrome and replaces it when the two differ. download() sets the public flags online,
 * chromebrowser and chromedriver to 0 or 1 as it checks the network, the Chrome registry entry and
 * the existing driver, so callers read them after the call. configjson is only ever set to 1. For
 * an update, the zip is saved as temp.zip, chromedriver.exe is extracted through Unzip, the zip is
 * deleted and a message box shows the old and new versions. Any exception in the try block is
 * swallowed, and the flags keep the values set so far.
 */
using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.IO.Compression;
using System.Windows.Forms;

namespace Excel暗記システム
{
  public class Download
  {
    public int online;
    public int chromebrowser;
    public int chromedriver;
    public int configjson;
    public void download()
    {
        // online, configjson and chromebrowser are reset at each call, but chromedriver changes
        // only once the driver check is reached.
        online = 1;
        configjson = 1;
        chromebrowser = 1;
        if (NetworkInterface.GetIsNetworkAvailable())
        {
            online = 1; //オンライン
        }
        else
        {
            // Without a network connection the method returns before any registry, file or web
            // access.
            online = 0;
            return;
        }

        try
        {
            //ChromeDriverのパス
            string chromeDriverRootPath = @".\";
            string chromeDriverPath = @".\chromedriver.exe";

            //現在のChromeDriverのバージョン取得
            string currentDriverVersion = ChromeDriverVersion.GetCurrentDriverVersion(chromeDriverPath);
            // The value 0.0 is the marker GetCurrentDriverVersion returns for a missing driver
            // file.
            if (currentDriverVersion == "0.0")
            {
                chromedriver = 0;
            }
            else
            {
                chromedriver = 1;
            }

            Console.WriteLine("現行ChromeDriverパス: " + chromeDriverPath);
            Console.WriteLine("現行Driverバージョン: " + currentDriverVersion);

            //現在インストールされているChromeのバージョン取得
            BrowserVersion.BrowserInfo chromeBrowser = BrowserVersion.GetBrowserInfo(BrowserVersion.BrowserName.Chrome);
            // With no Chrome entry, nothing is downloaded and chromebrowser stays 0.
            if (chromeBrowser == null)
            {
                chromebrowser = 0;
                return;
            }
            else
            {
                chromebrowser = 1;
            }

            string chromeVersion = chromeBrowser.Version;
            Console.WriteLine("現行Chromeバージョン: " + chromeVersion);

            //Chromeに対応する最新のChromeDriverのバージョン取得
            string latestDriverVersion = ChromeDriverVersion.GetLatestDriverVersion(chromeVersion);
            Console.WriteLine("最新Driverバージョン: " + latestDriverVersion);
            Console.WriteLine("");

            //現行バージョンと最新バージョンを比較して、最新バージョンがあれば更新する
            if (chromedriver == 0 || currentDriverVersion != latestDriverVersion)
            {
                Console.WriteLine("ChromeDriverが更新されています。");
                string driverDownloadURL = ChromeDriverVersion.BuildChromeDriverURL(latestDriverVersion);
                
                //ディレクトリが存在しなかったら作っておく
                if (!Directory.Exists(chromeDriverRootPath))
                {
                    Console.WriteLine("ディレクトリ" + chromeDriverRootPath + "を作成します。");
                    Directory.CreateDirectory(chromeDriverRootPath);
                }
                //カレントディレクトリをドライバーファイルの置き場にしておく
                Directory.SetCurrentDirectory(chromeDriverRootPath);

                Console.WriteLine("アーカイブ取得..." + driverDownloadURL);
                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(driverDownloadURL, "temp.zip");
                }
                Console.WriteLine("アーカイブ解凍");
                // An existing chromedriver.exe is overwritten; if the archive lacks that entry,
                // Unzip only logs it and the old driver stays.
                Unzip("temp.zip", "chromedriver.exe");
                File.Delete("temp.zip");

                // The driver is run again so that the message shows the version actually on disk.
                string afterver = ChromeDriverVersion.GetCurrentDriverVersion(chromeDriverPath);
                Console.WriteLine("更新後バージョン: " + afterver);
                MessageBox.Show("ChromeDriverを最新版に更新しました。\r\n" + 
                    "現在の Chromeブラウザ のバージョン: " + chromeVersion + "\r\n" +
                    "ChromeDriverのパス: " + chromeDriverPath + "\r\n" +
                    "今までの ChromeDriver のバージョン: " + currentDriverVersion + "\r\n" + 
                    "現在の ChromeDriver のバージョン: " + afterver + "\r\n"
                    );
            }
            else
            {
                Console.WriteLine("ChromeDriverは最新です。");
            }

        }
        catch (Exception)
        {
            //更新に失敗しても無視する
        }
    }
        /// <summary>
        /// The entry is looked up by its exact full name inside the archive, so a driver stored in
        /// a subfolder is not found.
        /// </summary>
        private static void Unzip(string archiveFileName, string exeFileName)
        {
            //アーカイブを開く
            using (ZipArchive archive = ZipFile.OpenRead(archiveFileName))
            {
                //アーカイブ内にドライバーが存在するか確認
                ZipArchiveEntry driverZipEntry = archive.GetEntry(exeFileName);
                if (driverZipEntry == null)
                {
                    Console.WriteLine(archiveFileName + "内に" + exeFileName + " が見つかりませんでした。");
                    return;
                }

                //ドライバーを解凍
                driverZipEntry.ExtractToFile(exeFileName, true);
            }
        }
  }
}
