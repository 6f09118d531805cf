/*
 * Describes a player region by display name and short code, and keeps the launcher's global region
 * selection state. Region values compare by name and short name, so one parsed from its 'Name
 * (XX)' text equals one built directly, which lets them serve as dictionary keys. RegionSelection
 * holds the allowed choices, the per-region source file paths and the target path. Its copy method
 * puts the chosen region's file in place and records the outcome for the error dialog. Loading and
 * saving the chosen region are passed through to GameInstallationRegistry.
 */
using System.Text.RegularExpressions;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using System;
using System.Windows.Forms;
using System.IO.IsolatedStorage;
using System.Security;
using System.IO;
using System.Runtime.InteropServices;
using System.Drawing;
using Microsoft.Win32;
using System.Net.Sockets;
using System.Management;
using Hosting;

namespace Hosting
{
    [ComVisibleAttribute(false)]
    public class Region : IEquatable<Region>
    {
        public string Name { get; private set; }
        public string ShortName { get; private set; }
        public string EnvironmentGamePath { get; private set; }
        /// <summary>
        /// Matches the text ToString produces: 'North America (NA)' yields the groups 'North
        /// America' and 'NA'. Because of the anchors, the short code must be exactly two characters
        /// inside the final parentheses.
        /// </summary>
        public static Regex Format = new Regex(@"^(.*?) \((..)\)$");

        public Region(string name, string shortName)
        {
            Name = name;
            ShortName = shortName;
            // The per-region path is the client environment path with every occurrence of its file
            // name (without extension) suffixed by an underscore and the short code. For a path
            // ending in Environment.ini and short name NA, the result ends in Environment_NA.ini.
            string environmentGameName = Path.GetFileNameWithoutExtension(cGlobals.CLIENT_ENVIRONMENT);
            EnvironmentGamePath = cGlobals.CLIENT_ENVIRONMENT.Replace(environmentGameName, string.Format("{0}_{1}", environmentGameName, ShortName) );
        }

        #region Equatable Support
        public bool Equals(Region other)
        {
            if ((object)other == null)
            {
                return false;
            }
            return this.Name == other.Name
                && this.ShortName == other.ShortName;
        }

        public override bool Equals(object obj)
        {
            if (obj is Region)
            {
                return this.Equals(obj as Region);
            }
            return false;
        }

        public override int GetHashCode()
        {
            // The XOR of the two string hashes gives equal regions equal hash codes, which the
            // Dictionary lookups in RegionSelection depend on.
            return this.Name.GetHashCode() ^ this.ShortName.GetHashCode();
        }

        public static bool operator ==(Region left, Region right)
        {
            // Casting to object compares references without calling this operator again, which
            // would otherwise recurse.
            if ((object)left == null)
            {
                return (object)right == null;
            }
            return left.Equals(right);
        }

        public static bool operator !=(Region left, Region right)
        {
            return !(left == right);
        }
        #endregion

        public override string ToString()
        {
            return String.Format("{0} ({1})", this.Name, this.ShortName);
        }

        /// <summary>
        /// Returns null for null input or for text not in the 'Name (XX)' form, so callers must
        /// check the result.
        /// </summary>
        public static Region FromString(string s)
        {
            if (s == null)
            {
                return null;
            }
            Match match = Region.Format.Match(s);
            if (!match.Success)
            {
                return null;
            }
            return new Region(match.Groups[1].Value, match.Groups[2].Value);
        }
    }

    #region Region Selection Common/Global State
    internal static class RegionSelection
    {
        /// <summary>
        /// Placeholder value with short name NO, distinct from the North America entry in
        /// PlayerChoices.
        /// </summary>
        public static Region NoRegion = new Region("No Region", "NO" );

        #region Settings for Valid Player Region Choices
        public static List<Region> PlayerChoices
        {
            get;
            private set;
        }
        #endregion

        #region Settings for Destination
        public static bool ErrorUserSelectionRequired
        {
            get;
            set;
        }

        public static bool ErrorFileCopyFailed
        {
            get;
            private set;
        }

        public static string ErrorFileCopyMessage
        {
            get;
            private set;
        }
        #endregion

        /// <summary>
        /// PlayerChoices starts with North America as its single entry and the per-region path map
        /// starts empty. Both are created before any member of the class is first used.
        /// </summary>
        static RegionSelection()
        {
            List<Region> playerChoices = new List<Region>();
            playerChoices.Add(new Region("North America", "NA"));
            PlayerChoices = playerChoices;

            EnvironmentGameTempPathsPerRegion = new Dictionary<Region, String>();
        }

        #region Settings for Source of EnvironmentGameNN.ini per region
        public static Dictionary<Region, String> EnvironmentGameTempPathsPerRegion
        {
            get;
            private set;
        }
        #endregion

        #region Settings for Destination of Copying File
        public static string EnvironmentGameCopyTargetPath
        {
            get;
            set;
        }
        #endregion

        #region Methods for Copying File
        /// <summary>
        /// EnvironmentGameTempPathsPerRegion must hold an entry for the region, and
        /// EnvironmentGameCopyTargetPath must be set, before this is called. A missing entry or any
        /// copy error sets ErrorFileCopyFailed and builds ErrorFileCopyMessage, which includes
        /// exception text only when one was thrown. A successful copy clears the message to null.
        /// </summary>
        public static void CopyEnvironmentGameForRegionInToPlace(Region region)
        {
            Exception ex = null;
            string sourcePath;
            if (!EnvironmentGameTempPathsPerRegion.TryGetValue(region, out sourcePath))
            {
                ErrorFileCopyFailed = true;
            }
            else
            {
                try
                {
                    #region copy file
                    // Creates the target folder if needed; File.Copy with overwrite set to true
                    // then replaces any file left by an earlier copy.
                    System.IO.Directory.CreateDirectory(Path.GetDirectoryName(EnvironmentGameCopyTargetPath));
                    System.IO.File.Copy(sourcePath, EnvironmentGameCopyTargetPath, true);
                    cLog.Warning("CopyEnvironmentGameForRegionInToPlace succeeded");
                    ErrorFileCopyFailed = false;
                    #endregion copy file
                }
                catch (Exception exFile)
                {
                    ex = exFile;
                    cLog.Warning("CopyEnvironmentGameForRegionInToPlace failed: " + exFile.ToString());
                    ErrorFileCopyFailed = true;
                }
            }

            if (ErrorFileCopyFailed)
            {
                string warning = "Could not download and copy '{0}' file for region '{1}' in to place. However, a version downloaded in a previous session may still be in place.{2}";
                ErrorFileCopyMessage = String.Format(warning
                    , Path.GetFileName(cGlobals.CLIENT_ENVIRONMENT) // '{0}'
                    , region // '{1}'
                    , ex == null ? String.Empty : (Environment.NewLine + Environment.NewLine + ex.ToString()) //'{2}'
                );
            }
            else
            {
                ErrorFileCopyMessage = null;
            }
        }

        /// <summary>
        /// Intended to follow a failed copy; after a successful one ErrorFileCopyMessage is null
        /// and the box would show no text.
        /// </summary>
        public static void ShowEnvironmentGameForRegionFileCopyError()
        {
            MessageBox.Show(ErrorFileCopyMessage, "Warning",
                                MessageBoxButtons.OK, 
                                MessageBoxIcon.Warning);
        }
        #endregion Methods for Copying File

        #region Registry Methods
        public static Region RegistryLoad()
        {
            return GameInstallationRegistry.GetRegistryRegion();
        }

        public static bool RegistrySave(Region region)
        {
            return GameInstallationRegistry.SetRegistryRegion(region);
        }
        #endregion

    }
    #endregion

}
