/*
 * If a path argument is given, its full path is first stored as ConfigPath under the current
 * user's registry key. Then the settings are loaded through ConfigManager.GetConfig and every
 * public property is printed as name and value.
 */
using System;
using System.IO;
using ApiCaller.Conf;

namespace ApiCaller.Example
{
    class Program
    {
        static void Main(string[] args)
        {
            //インストーラと同じく、設定ファイルのパスをレジストリに登録する
            if (args.Length > 0)
            {
                using (var regKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\BRIVARIA SYLANO\Tamburello\STAF"))
                {
                    // GetFullPath makes a relative argument absolute, so the stored path still
                    // works from another working folder.
                    regKey.SetValue("ConfigPath", Path.GetFullPath(args[0]));
                }
            }

            ApiCallerSettings settings = ConfigManager.GetConfig();
            foreach (var property in typeof(ApiCallerSettings).GetProperties())
            {
                Console.WriteLine(property.Name + ": " + property.GetValue(settings));
            }
        }
    }
}
