// Stand-in for the RoadMate editor, a host program that is not rebuilt. It opens the scene that the
// launcher hands it (-DtOpenFile="<file>", none for a new scene), records a file in the launcher's
// recent list as the launcher writes an entry on rename and copy, and waits for Enter.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace RMLauncher.Editor
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            const string option = "-DtOpenFile=";
            var file = args.FirstOrDefault(a => a.StartsWith(option))?.Substring(option.Length).Trim('"');

            if (string.IsNullOrEmpty(file))
            {
                Console.WriteLine("RoadMate editor (stand-in): opened a new scene.");
            }
            else
            {
                Console.WriteLine("RoadMate editor (stand-in): opened " + file);
                using (var md5 = MD5.Create())
                {
                    var key = string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(file)).Select(b => b.ToString("x2")));
                    using (var k = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\UE\RoadMateEditor\RMLauncher\" + key))
                    {
                        k.SetValue("Save", file);
                        k.SetValue("Time", DateTime.Now.ToString("yyyy.MM.dd-HH.mm.ss"));
                    }
                }
            }

            Console.WriteLine("Press Enter to close.");
            Console.ReadLine();
        }
    }
}
