/*
 * Reads the caller's protocol, URLs, method, log file and timeout settings from an XML file and
 * keeps them in a static field, so only the first successful GetConfig call touches the disk. The
 * file is chosen from a per-user registry value first, then two fixed fallback paths, taking the
 * first that exists. XmlSerializer then maps its elements onto the settings class.
 */
using System;
using System.Xml.Serialization;
using System.IO;

namespace ApiCaller.Conf
{
    /// <summary>
    /// XmlSerializer maps each public read/write property to a child element of the same name, and
    /// leaves absent elements at their defaults: null strings and zero integers.
    /// </summary>
    public class ApiCallerSettings
    {
        public string Protocol { get; set; }
        public string LoginUrl { get; set; }
        public string UploadUrl { get; set; }
        public string UploadZipUrl { get; set; }
        public string UploadZipCheckUrl { get; set; }
        public string DownloadUrl { get; set; }
        public string Method { get; set; }
        public string LogFile { get; set; }

        public int UploadTimeout { get; set; }
        public int UploadCheckTimeout { get; set; }
        public int UploadCheckInterval { get; set; }

        /// <summary>
        /// XmlSerializer requires a public parameterless constructor to create the instance before
        /// filling its properties.
        /// </summary>
        public ApiCallerSettings()
        {

        }

    }

    /// <summary>
    /// 設定管理クラス
    /// </summary>
    public static class ConfigManager
    {
        #region メンバ変数
        /// <summary>
        /// Stays null until a load succeeds, after which every call returns this same instance
        /// without rereading the file.
        /// </summary>
        private static ApiCallerSettings settings = null;
        #endregion

        /// <summary>
        /// 設定XMLの取得
        /// </summary>
        public static ApiCallerSettings GetConfig()
        {
            if (settings == null)
            {
                string confPath = null;

                //レジストリをみて、パスがあれば優先して取る
                using (var regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\BRIVARIA SYLANO\Tamburello\STAF"))
                {
                    if (regKey != null)
                    {
                        // The cast yields null when the value is missing or not a string, and
                        // File.Exists returns false for null, so the lookup falls through to the
                        // fixed paths.
                        var regVal = regKey.GetValue("ConfigPath") as String;
                        if (File.Exists(regVal))
                        {
                            confPath = regVal;
                        }
                    }
                }

                //バージョン入り
                if (String.IsNullOrEmpty(confPath))
                {
                    // Checked only when the registry gave no existing file; the next path is tried
                    // only if this one is also absent.
                    confPath = Path.Combine(@"D:\BrivariaData\Share\staf", "ApiCallerSettings.xml");
                    if (!File.Exists(confPath))
                    {
                        confPath = null;
                    }
                }

                //バージョンなし
                if (String.IsNullOrEmpty(confPath))
                {
                    confPath = Path.Combine(@"C:\BRIVARIA SYLANO\BrivariaData\Share\staf", "ApiCallerSettings.xml");
                    if (!File.Exists(confPath))
                    {
                        confPath = null;
                    }
                }

                XmlSerializer serializer = new XmlSerializer(typeof(ApiCallerSettings));
                // If no candidate file exists, confPath is null here and the FileStream
                // constructor throws ArgumentNullException.
                using (FileStream fs = new FileStream(confPath, FileMode.Open, FileAccess.Read))
                {
                    // Deserialize returns null only for a root marked xsi:nil; malformed XML or
                    // another root element throws, so settings stays null and the next call retries
                    // the whole lookup.
                    settings = serializer.Deserialize(fs) as ApiCallerSettings;
                    fs.Close();
                }
            }

            return settings;
        }
    }
}
