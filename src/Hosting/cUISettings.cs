/*
 * Holds the launcher's skin settings: image paths, fonts and colours, plus each button's images
 * and position. cButtons keeps one image per mouse state and chooses between a position set from
 * the GUI and one read from the localization XML. cStaticResource builds a cButtons for each
 * etButtons value on first use, which loads all their bitmaps at that point. Load reads a "GUI"
 * section through cGlobals.LoadXml into the shared buttons, and Save writes the positions back,
 * but only into a localization file that does not exist yet.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Drawing;
using System.IO;

namespace Hosting
{

    /// <summary>
    /// One button's images for the Default, On and Over states, indexed by etEvent, plus two
    /// candidate screen positions.
    /// </summary>
    class cButtons
    {
        public enum etEvent
        {
            Default,
            On,
            Over,
            /// <summary>
            /// Count of states and the array size, not a state; GetBitmap(MAX) is out of range.
            /// </summary>
            MAX
        };
        private Bitmap[] m_btBitmaps;
        private String[] m_sPathImages;

        private Point m_ptLocationGUI;
        private Point m_ptLocationExternalXml;

        public String[] PathImages
        {
            get { return m_sPathImages; }
        }

        public Point LocationGUI
        {
            set { m_ptLocationGUI = value; }
        }

        public Point LocationExternalXml
        {
            set { m_ptLocationExternalXml = value; }
        }

        /// <summary>
        /// The XML position wins unless it is (0,0), since Point.IsEmpty means both coordinates are
        /// zero. XML (0,0) with GUI (10,20) returns (10,20), so an XML position at the origin can
        /// never be chosen.
        /// </summary>
        public Point SuitableLocation
        {
            get
            {
                if (m_ptLocationExternalXml.IsEmpty)
                {
                    return m_ptLocationGUI;
                }
                else
                {
                    return m_ptLocationExternalXml;
                }
            }
        }

        /// <summary>
        /// Both positions start empty, so SuitableLocation is (0,0) until one is set. Images load
        /// at once through Set.
        /// </summary>
        public cButtons(String sDefault, String sOn, String sOver)
        {
            m_ptLocationGUI = Point.Empty;

            m_ptLocationExternalXml = Point.Empty;

            m_btBitmaps = new Bitmap[3];
            m_sPathImages = new String[3];

            Set(sDefault, sOn, sOver);
        }

        public Bitmap GetBitmap(etEvent ev)
        {
            return m_btBitmaps[(int)ev];
        }

        /// <summary>
        /// A load failure is logged, not thrown. Bitmaps after the failing one stay null, and
        /// GetBitmap then returns null for them.
        /// </summary>
        private void Set(String sDefault, String sOn, String sOver)
        {
            try
            {
                // The image paths are stored exactly as given.
                m_sPathImages[(int)etEvent.Default] = sDefault;
                m_sPathImages[(int)etEvent.On] = sOn;
                m_sPathImages[(int)etEvent.Over] = sOver;

                LoadBitmaps();
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
        }

        /// <summary>
        /// Reloads all three images from the stored paths; unlike the constructor path, exceptions
        /// reach the caller.
        /// </summary>
        public void LoadBitmaps()
        {
            m_btBitmaps[(int)etEvent.Default] = cMain.LoadBitmap(m_sPathImages[(int)etEvent.Default]);
            m_btBitmaps[(int)etEvent.On] = cMain.LoadBitmap(m_sPathImages[(int)etEvent.On]);
            m_btBitmaps[(int)etEvent.Over] = cMain.LoadBitmap(m_sPathImages[(int)etEvent.Over]);
        }
    };

    class cUISettings : cSettings
    {
        public enum etButtons
        {
            CloseWindow,
            MinimiseWindow,

            Start,

            OptionCollapse,
            OptionExpanded,

            Language,

            Repair,
            Region,

            /// <summary>
            /// Sizes the button array in cStaticResource.
            /// </summary>
            MAX
        };

        /// <summary>
        /// The static constructor runs on first use, and every etButtons value below MAX gets a
        /// cButtons there. All button bitmaps are therefore loaded at that point.
        /// </summary>
        public static class cStaticResource
        {
            static cButtons[] m_Buttons = null;

            static cStaticResource()
            {
                m_Buttons = new cButtons[(int)etButtons.MAX];

                m_Buttons[(int)etButtons.CloseWindow] = new cButtons(@"skin\closewindow_default.gif", @"skin\closewindow_on.gif", @"skin\closewindow_over.gif");

                m_Buttons[(int)etButtons.MinimiseWindow] = new cButtons(@"skin\minimisewindow_default.gif", @"skin\minimisewindow_on.gif", @"skin\minimisewindow_over.gif");

                m_Buttons[(int)etButtons.OptionCollapse] = new cButtons(@"skin\optionsbutton_default.gif", @"skin\optionsbutton_on.gif", @"skin\optionsbutton_over.gif");

                m_Buttons[(int)etButtons.OptionExpanded] = new cButtons(@"skin\optionsopenbutton_default.gif", @"skin\optionsopenbutton_on.gif", @"skin\optionsopenbutton_over.gif");

                m_Buttons[(int)etButtons.Language] = new cButtons(@"skin\languagebutton_default.gif", @"skin\languagebutton_on.gif", @"skin\languagebutton_over.gif");

                m_Buttons[(int)etButtons.Region] = new cButtons(@"skin\regionbutton_default.gif", @"skin\regionbutton_on.gif", @"skin\regionbutton_over.gif");

                m_Buttons[(int)etButtons.Repair] = new cButtons(@"skin\repairbutton_default.gif", @"skin\repairbutton_on.gif", @"skin\repairbutton_over.gif");

                m_Buttons[(int)etButtons.Start] = new cButtons(@"skin\startbutton_default.gif", @"skin\startbutton_on.gif", @"skin\startbutton_over.gif");
            }
            /// <summary>
            /// Shortcut for the bitmap of one state of one button.
            /// </summary>
            public static Bitmap GetButton(etButtons _bt, cButtons.etEvent _ev)
            {
                return GetButton(_bt).GetBitmap(_ev);
            }

            public static cButtons GetButton(etButtons _bt)
            {
                return m_Buttons[(int)_bt];
            }
        };

        /// <summary>
        /// Section name in the localization file, used both as the callback key for LoadXml and as
        /// the element name Save writes.
        /// </summary>
        private const string m_strXmlSubTitle = "GUI";

        /// <summary>
        /// Builds the path from APPLICATION_DIRECTORY, the root folder, the language and the name
        /// from cLocalization, joined with Path.DirectorySeparatorChar. Load(XmlReader) is
        /// registered under the "GUI" key of the map handed to cGlobals.LoadXml. Errors are logged,
        /// not thrown.
        /// </summary>
        public static void Load(string sMetaRootLanguageFolder, string sLanguage)
        {
            try
            {
                string strLocalizationFileName = cLocalization.GetLocalizationFileName(sLanguage);
                string sFilename = cGlobals.APPLICATION_DIRECTORY + Path.DirectorySeparatorChar + sMetaRootLanguageFolder + Path.DirectorySeparatorChar + sLanguage + Path.DirectorySeparatorChar + strLocalizationFileName;

                Dictionary<string, cGlobals.sFunctor> dicCallbackReference = new Dictionary<string, cGlobals.sFunctor>(1);
                dicCallbackReference[m_strXmlSubTitle] = new cGlobals.sFunctor(new cGlobals.InterfaceXmlDelegate(Load));

                cGlobals.LoadXml(sFilename, ref dicCallbackReference);
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
        }

        /// <summary>
        /// Creates the language folder if needed, then writes only when the file is absent. An
        /// existing file is left unchanged with a warning, so this overload never updates positions
        /// in a file that is already there.
        /// </summary>
        public static void Save(string sMetaRootLanguageFolder, string sLanguage)
        {
            try
            {
                string strLocalizationFileName = cLocalization.GetLocalizationFileName(sLanguage);

                string sTargetDirectory = cGlobals.APPLICATION_DIRECTORY + Path.DirectorySeparatorChar + sMetaRootLanguageFolder + Path.DirectorySeparatorChar + sLanguage;

                if (false == Directory.Exists(sTargetDirectory))
                {
                    Directory.CreateDirectory(sTargetDirectory);
                }

                string sFilename = sTargetDirectory + Path.DirectorySeparatorChar + strLocalizationFileName;

                if (false == File.Exists(sFilename))
                {
                    // Save(string) starts a new document for the missing file.
                    Save(sFilename);
                }
                else
                {
                    cLog.Warning("Skipping to write " + sFilename);
                }
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
        }

        /// <summary>
        /// Reads X and Y pairs for the collapsed Options, Language, Region, Repair and Start
        /// buttons; CloseWindow, MinimiseWindow and OptionExpanded get no XML position. A pair left
        /// at 0,0 stores an empty point, so SuitableLocation falls back to the GUI position.
        /// </summary>
        static void Load(XmlReader reader)
        {
            try
            {
                int x = 0, y = 0;

                cSettings.SetAttributeValue(reader.GetAttribute("OptionsButtonX"), ref x);
                cSettings.SetAttributeValue(reader.GetAttribute("OptionsButtonY"), ref y);
                cUISettings.cStaticResource.GetButton(cUISettings.etButtons.OptionCollapse).LocationExternalXml = new Point(x, y);

                // Reset so each pair starts from 0 rather than from the previous button's values.
                x = 0;
                y = 0;
                cSettings.SetAttributeValue(reader.GetAttribute("LanguageButtonX"), ref x);
                cSettings.SetAttributeValue(reader.GetAttribute("LanguageButtonY"), ref y);
                cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Language).LocationExternalXml = new Point(x, y);

                x = 0;
                y = 0;
                cSettings.SetAttributeValue(reader.GetAttribute("RegionButtonX"), ref x);
                cSettings.SetAttributeValue(reader.GetAttribute("RegionButtonY"), ref y);
                cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Region).LocationExternalXml = new Point(x, y);

                x = 0;
                y = 0;
                cSettings.SetAttributeValue(reader.GetAttribute("RepairButtonX"), ref x);
                cSettings.SetAttributeValue(reader.GetAttribute("RepairButtonY"), ref y);
                cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Repair).LocationExternalXml = new Point(x, y);

                x = 0;
                y = 0;
                cSettings.SetAttributeValue(reader.GetAttribute("StartButtonX"), ref x);
                cSettings.SetAttributeValue(reader.GetAttribute("StartButtonY"), ref y);
                cUISettings.cStaticResource.GetButton(cUISettings.etButtons.Start).LocationExternalXml = new Point(x, y);

            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
        }

        /// <summary>
        /// Returns true once the file is written, and false when there is no root or any step
        /// throws (the error is logged). An existing file is loaded and only its GUI element is
        /// replaced, which keeps other sections. A missing file gets a new Localization root.
        /// </summary>
        static bool Save(string sFilename)
        {
            try
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.NewLineOnAttributes = true;
                settings.Encoding = Encoding.UTF8;

                XmlDocument doc = new XmlDocument();
                // With no resolver, loading does not fetch external DTDs or entities.
                doc.XmlResolver = null;
                if (File.Exists(sFilename))
                {
                    doc.Load(sFilename);
                }
                else
                {
                    doc.AppendChild(doc.CreateElement("Localization"));
                }

                if (doc.DocumentElement == null)
                {
                    return false;
                }

                // Remove the existing section.
                XmlNode node = doc.DocumentElement.SelectSingleNode(m_strXmlSubTitle);//keyname
                if (null != node)
                {
                    doc.DocumentElement.RemoveChild(node);
                }

                // Create a new section.
                XmlElement newEl = doc.CreateElement(m_strXmlSubTitle);

                // Add elements to the section.
                newEl.SetAttribute("StartButtonX", "" + cUISettings.cStaticResource.GetButton(etButtons.Start).SuitableLocation.X);
                // Each value is the button's SuitableLocation, so an XML position read by Load is
                // written back in preference to the GUI one. A Start button at GUI (120,340) with
                // no XML position writes StartButtonX="120" and StartButtonY="340".
                newEl.SetAttribute("StartButtonY", "" + cUISettings.cStaticResource.GetButton(etButtons.Start).SuitableLocation.Y);
                newEl.SetAttribute("OptionsButtonX", "" + cUISettings.cStaticResource.GetButton(etButtons.OptionCollapse).SuitableLocation.X);
                newEl.SetAttribute("OptionsButtonY", "" + cUISettings.cStaticResource.GetButton(etButtons.OptionCollapse).SuitableLocation.Y);
                newEl.SetAttribute("LanguageButtonX", "" + cUISettings.cStaticResource.GetButton(etButtons.Language).SuitableLocation.X);
                newEl.SetAttribute("LanguageButtonY", "" + cUISettings.cStaticResource.GetButton(etButtons.Language).SuitableLocation.Y);
                newEl.SetAttribute("RegionButtonX", "" + cUISettings.cStaticResource.GetButton(etButtons.Region).SuitableLocation.X);
                newEl.SetAttribute("RegionButtonY", "" + cUISettings.cStaticResource.GetButton(etButtons.Region).SuitableLocation.Y);
                newEl.SetAttribute("RepairButtonX", "" + cUISettings.cStaticResource.GetButton(etButtons.Repair).SuitableLocation.X);
                newEl.SetAttribute("RepairButtonY", "" + cUISettings.cStaticResource.GetButton(etButtons.Repair).SuitableLocation.Y);

                // The new section goes at the end of the root, after any other sections.
                doc.DocumentElement.AppendChild(newEl);

                // XmlWriter.Create with a path creates or overwrites the file, with indented
                // output and each attribute on its own line.
                using (XmlWriter writer = XmlWriter.Create(sFilename, settings))
                {
                    doc.Save(writer);
                }
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Skin image paths are relative. The status, ETA and percentage text below each have their
        /// own font name, size, bold, italic and colour defaults.
        /// </summary>
        public static String m_sWindow = @"skin\background.jpg";

        public static String m_sStartButtonError = @"skin\startbutton_error.gif";
        public static String m_sUpdatingImage = @"skin\startbutton_updating.gif";
        public static String m_sDisableRepairButton = @"skin\repairbutton_disabled.gif";
        public static String m_sDisableRegionButton = @"skin\regionbutton_disabled.gif";

        public static String m_sCurrentProgressEmpty = @"skin\updatebar1_background.gif";
        public static String m_sCurrentProgressFull = @"skin\updatebar1_fill.gif";
        public static String m_sOverallProgressEmpty = @"skin\updatebar2_background.gif";
        public static String m_sOverallProgressFull = @"skin\updatebar2_fill.gif";

        public static String m_sStatusFont = "Microsoft Sans Serif";
        public static float m_nStatusFontSize = 6.5f;
        public static Boolean m_bStatusFontBold = false;
        public static Boolean m_bStatusFontItalic = false;
        public static Color m_cStatusColor = Color.White;

        public static String m_sETAFont = "Microsoft Sans Serif";
        public static float m_nETAFontSize = 6.5f;
        public static Boolean m_bETAFontBold = false;
        public static Boolean m_bETAFontItalic = false;
        public static Color m_cETAColor = Color.White;

        public static String m_sPercentageFont = "Microsoft Sans Serif";
        public static float m_nPercentageFontSize = 6.5f;
        public static Boolean m_bPercentageFontBold = false;
        public static Boolean m_bPercentageFontItalic = false;
        public static Color m_cPercentageColor = Color.White;

        public static bool m_bSynchronous = false;
    }
};
