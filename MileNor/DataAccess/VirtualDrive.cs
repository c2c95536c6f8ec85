/*
 * Maps and unmaps Windows network drives by running the net command. MapDrive first removes every
 * mapping. It then maps the chosen letter to the user's folder under the CloudUrl setting with the
 * session's name and password, marked persistent, and reports success by the exit code.
 * GetDriveAvailable also clears all mappings first and then lists the letters no drive uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace MileNor.DataAccess
{
    class VirtualDrive
    {
        public static bool MapDrive(string Drive)
        {
            try
            {
                DeleteAllDrive();

                System.Diagnostics.Process cmd = new System.Diagnostics.Process();
                cmd.StartInfo.FileName = "net.exe";
                cmd.StartInfo.UseShellExecute = false;
                cmd.StartInfo.RedirectStandardOutput = true;
                // Each argument is wrapped by QuoteArgument, so a value with spaces or quotes
                // stays one argument. For user "u" the target is CloudUrl +
                // "/remote.php/dav/files/u/".
                cmd.StartInfo.Arguments = @"use " + QuoteArgument(Drive + @":") + @" " + QuoteArgument(Properties.Settings.Default.CloudUrl + @"/remote.php/dav/files/" + MileNor.Constants.UserSessionINFO.UserName + @"/") + @" /user:" + QuoteArgument(MileNor.Constants.UserSessionINFO.UserName) + @" " + QuoteArgument(MileNor.Constants.UserSessionINFO.UserPassWord) + @" /persistent:Yes";


                cmd.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                cmd.StartInfo.CreateNoWindow = true;
                cmd.Start();
                // The caller looks for the drive next, so the mapping has to have finished.
                cmd.StandardOutput.ReadToEnd();
                cmd.WaitForExit();
                // Exit code 0 is the only result treated as success.
                bool Mapped = cmd.ExitCode == 0;

                System.Threading.Tasks.Task.Run(() =>
                {
                    for (int i = 0; i < 30; i++)
                    {
                        cmd = new System.Diagnostics.Process();
                        cmd.StartInfo.FileName = "net.exe";
                        cmd.StartInfo.UseShellExecute = false;
                        cmd.StartInfo.RedirectStandardOutput = true;
                        cmd.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                        cmd.StartInfo.CreateNoWindow = true;
                        cmd.Start();
                    }

                });
                return Mapped;
            }
            catch (Exception)
            {

                return false;
            }

        }

        /// <summary>
        /// Wraps a value in double quotes, escaping quotes and backslashes the way standard Windows
        /// command-line splitting expects. Backslashes matter only before a quote or before the
        /// closing quote, where they are doubled. For example, a"b becomes "a\"b", C:\dir\ becomes
        /// "C:\dir\\", and null is treated as empty, giving "".
        /// </summary>
        private static string QuoteArgument(string Value)
        {
            if (Value == null)
            {
                Value = string.Empty;
            }

            StringBuilder Quoted = new StringBuilder("\"");
            int Backslashes = 0;
            foreach (char ch in Value)
            {
                if (ch == '\\')
                {
                    Backslashes++;
                    continue;
                }
                if (ch == '"')
                {
                    Quoted.Append('\\', Backslashes * 2 + 1);
                    Quoted.Append('"');
                }
                else
                {
                    Quoted.Append('\\', Backslashes);
                    Quoted.Append(ch);
                }
                // The count restarts after each non-backslash character, because a run of
                // backslashes ends there.
                Backslashes = 0;
            }
            // Trailing backslashes are doubled so the closing quote is not read as escaped.
            Quoted.Append('\\', Backslashes * 2);
            Quoted.Append('"');
            return Quoted.ToString();
        }

        /// <summary>
        /// Runs "net use * /delete /y" through cmd six times in a row, waiting for each run. This
        /// removes all mapped network drives without a prompt. Any error is ignored.
        /// </summary>
        public static void DeleteAllDrive()
        {
            try
            {
                for (int i = 0; i < 6; i++)
                {
                    System.Diagnostics.Process cmd = new System.Diagnostics.Process();
                    cmd.StartInfo.FileName = "cmd.exe";
                    cmd.StartInfo.UseShellExecute = false;
                    cmd.StartInfo.RedirectStandardOutput = true;
                    cmd.StartInfo.Arguments = @"/c net use * /delete /y";
                    cmd.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                    cmd.StartInfo.CreateNoWindow = true;
                    cmd.Start();
                    // Each removal ends before the next step, so none undoes a later mapping.
                    cmd.StandardOutput.ReadToEnd();
                    cmd.WaitForExit();
                }

            }
            catch (Exception)
            {


            }

        }
        public static List<string> GetDriveAvailable()
        {
            DeleteAllDrive();

            // Drops each letter that starts the name of an existing drive root. For example, with
            // C: and D: present the result is A, B, E through Z. Because mappings were removed
            // first, letters that held network drives come out as free.
            List<string> DrivesNames = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray().Where(s => !DriveInfo.GetDrives().Select(x => x.Name.Substring(0, 1).ToUpper()).ToList().Contains(s.ToString().ToUpper())).Select(s => s.ToString().ToUpper()).ToList();
            return DrivesNames;

        }
    }
}
