using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.IO;

namespace PostUninstaller
{
    class Program
    {
        static void Main(string[] args)
        {
            // Any exception ends the whole run silently, so versions not yet handled are left as
            // they are.
            try
            {
                // List of registry keys for Maya installation locations, highest version to lowest
                string[] subKeyPaths = {
                    @"SOFTWARE\Autodesk\Maya\2017\Setup\InstallPath",
                    @"SOFTWARE\Autodesk\Maya\2016\Setup\InstallPath",
                    @"SOFTWARE\Autodesk\Maya\2015\Setup\InstallPath",
                    @"SOFTWARE\Autodesk\Maya\2014\Setup\InstallPath",
                    @"SOFTWARE\Autodesk\Maya\2013\Setup\InstallPath",
                    @"SOFTWARE\Autodesk\Maya\2012\Setup\InstallPath"
                };

                List<string> mayaLocations = new List<string>();

                // mayaExists stores whether a Maya version is installed, versions
                // 2017-2014 in the 32-bit registry view, and then the same versions
                // in the 64-bit registry view in that order
                bool[] mayaExists = new bool[8];

                // Maya version folder names for retrieving Maya.env
                string[] mayaVersions = {
                    "2017",
                    "2016",
                    "2015",
                    "2014",
                    "2013",
                    "2012",
                    "2017-x64",
                    "2016-x64",
                    "2015-x64",
                    "2014-x64",
                    "2013-x64",
                    "2012-x64"
                };
                int index = 0;

                // Loop for getting Maya installation locations
                foreach (var path in subKeyPaths)
                {
                    using (var view32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(path))
                    {
                        if (view32 != null)
                        {
                            mayaExists[index] = true;
                            Console.WriteLine(view32.GetValue("MAYA_INSTALL_LOCATION"));
                            mayaLocations.Add((string)view32.GetValue("MAYA_INSTALL_LOCATION"));
                        }
                    }

                    using (var view64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(path))
                    {
                        if (view64 != null)
                        {
                            // 64-bit flags go in slots 4-7, after the four 32-bit slots, so 2017
                            // in the 64-bit view sets slot 4.
                            mayaExists[index + 4] = true;
                            Console.WriteLine(view64.GetValue("MAYA_INSTALL_LOCATION"));
                            mayaLocations.Add((string)view64.GetValue("MAYA_INSTALL_LOCATION"));
                        }
                    }

                    index++;
                    // Only the first four paths (2017-2014) are read, because mayaExists has four
                    // slots per registry view.
                    if (index == 4) break;
                }

                // Get Welviro tools folder
                string welviroFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\maya\Welviro\CheckMate Tools For Maya";

                // Reused as a position in mayaVersions: flag slots 0-3 map to names 0-3, and slots
                // 4-7 map to names 6-9 ("2017-x64" to "2014-x64").
                index = 0;

                // Loop for editing Maya.env
                foreach (var exists in mayaExists)
                {
                    if (exists)
                    {
                        string versMayaEnvPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\maya\" + mayaVersions[index] + @"\Maya.env";
                        // Without a Maya.env for the version, its shelf file is left in place too.
                        if (File.Exists(versMayaEnvPath))
                        {
                            // The file is rewritten afterwards even when no line matches.
                            List<string> mayaEnvLines = new List<string>(File.ReadAllLines(versMayaEnvPath));
                            List<int> welviroPathIndexes = new List<int>();

                            // Add Welviro folder locations to a list to be removed
                            for (int i = 0; i < mayaEnvLines.Count; i++)
                            {
                                // Only an exact whole-line match is removed, so other spacing or
                                // extra text on the line keeps it.
                                if (mayaEnvLines[i] == "PYTHONPATH = " + welviroFolder)
                                {
                                    welviroPathIndexes.Add(i);
                                }
                            }

                            // Remove all Welviro folder locations from Maya.env
                            for (int i = welviroPathIndexes.Count - 1; i >= 0; i--)
                            {
                                mayaEnvLines.RemoveAt(welviroPathIndexes[i]);
                            }

                            // Write the new Maya.env
                            File.WriteAllLines(versMayaEnvPath, mayaEnvLines);

                            // Delete Welviro Maya prefs
                            File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\maya\" + mayaVersions[index] + @"\prefs\shelves\shelf_Welviro.mel");

                            welviroPathIndexes.Clear();
                            mayaEnvLines.Clear();
                        }
                    }
                    // After the 32-bit flags, step past 2013 and 2012 to the -x64 names.
                    index = index == 3 ? 6 : index + 1;
                }
            }
            catch { }
        }
    }
}
