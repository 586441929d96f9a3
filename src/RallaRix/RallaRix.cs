/*
 * Sets up the main window of a WinForms tool whose fields tie it to ECU sessions, exchange
 * storages and the CarAPI connection and sequence interfaces. On construction it builds the
 * controls, reads a version string from an XML file in the user's application-data folder, logs it
 * and shows it as the window title. It then fills the device combo box with ECU types and calls
 * ReadEcuData, ResizeForBrowser(false) and CompleteInitialization in that order. The combo box
 * lists header items, each followed by the entries that refer back to it, plus a few ungrouped
 * entries.
 */
using System;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Collections.Generic;
using ServiceAPILib;
using CarAPILib;
using CarExchangeStorageLib;
using CarAPIUtilities;
using IExchangeStorage = CarExchangeStorageLib.IExchangeStorage;

namespace RallaRix
{
    public partial class RallaRix : Form
    {
        #region MEMBERS
        static bool IsReady;

        /// <summary>
        /// Starts as "N/A" and keeps that value unless the version lookup in the constructor
        /// succeeds; the constructor both logs it and uses it as the form's title.
        /// </summary>
        string statusMessage = "N/A";
        CoLogHelper logHelper = new CoLogHelperClass();         //Log
        Stopwatch stepStopwatch = new Stopwatch();              //Time messurement
        ECUHelper ecuHelper;

        //Static global objects
        static CarAPIUtilities.CarAPIUtilities carApiUtilities;
        /// <summary>
        /// Static like the executor below, so one instance is shared by every RallaRix form in the
        /// process rather than held per window.
        /// </summary>
        static IConnectionControl connectionControl;          //Connection control
        static CoSequenceExecutor sequenceExecutor;           //Execute sequence interface

        /// <summary>
        /// ECU sessions keyed by an integer.
        /// </summary>
        Dictionary<int, EcuSession> entries = new Dictionary<int, EcuSession>();
        List<IExchangeStorage> exchangeStorages;
        int storageIndex;
        bool isBusy;

        System.ComponentModel.IContainer components;
        Button StartButton;
        Label statusLabel;
        ProgressBar progressBar;
        Button WriteButton;
        OpenFileDialog openFileDialog;
        ComboBox deviceComboBox;
        Label itemInfoLabel;
        Label hintLabel;
        CheckBox alwaysOnTopCheckBox;
        LinkLabel serviceLink;
        WebBrowser helpBrowser;
        LinkLabel siteLink;
        Button ReadButton;
        SaveFileDialog saveFileDialog;
        Label footerLabel;
        System.Windows.Forms.Timer pollTimer;
        #endregion
        #region EVENTS

        /// <summary>
        /// NoInlining keeps the JIT from inlining this method into its callers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RallaRix()
        {
            // Must run first: the combo box and the other controls are null until it creates them,
            // and PopulateEcuTypes uses them right after.
            InitializeComponent();

            // Read version from XML
            string xmlPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ctrl_bosch_ml2.xml");
            XmlDocument xmlDoc = new XmlDocument();
            // Any failure falls back to "N/A", including a missing or malformed file. It also
            // covers a missing node, since SelectSingleNode then returns null and reading
            // InnerText throws NullReferenceException.
            try
            {
                xmlDoc.Load(xmlPath);
                // The XPath finds the first Version/Number/Version element under the named root
                // anywhere in the document. Only its text is used, with "Version " put in front.
                statusMessage = "Version " + xmlDoc.SelectSingleNode("//com.talbefen.ecu_plugin.bosch.ML2/Version/Number/Version").InnerText;
            }
            catch
            {
                statusMessage = "N/A";
            }

            // Logs the same text the title shows, so a failed lookup is logged as "N/A" too.
            logHelper.PostString(LogStringType.LogString, statusMessage);
            Text = statusMessage;
            // Fills the device list before the remaining setup calls, in the order written here.
            PopulateEcuTypes();
            ReadEcuData();
            ResizeForBrowser(false);
            CompleteInitialization();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PopulateEcuTypes()
        {
            ComboBoxItem group;
            // Clears first, so calling this again rebuilds the list rather than appending
            // duplicates.
            deviceComboBox.Items.Clear();

            //ME17.9.7
            group = new ComboBoxItem("--- ME17.9.7.\"UAZ\".M/ME.E4 ---", ECUHelper.ECUType.GROUP_M_opE_17_9_7_op1, 65535, false, "", null);
            // The header flag is set after construction because every constructor call here passes
            // false in that position. Each header is added before its members, so it appears
            // directly above them in the list.
            group.GroupItem = true;
            deviceComboBox.Items.Add(group);
            // Member entries pass the header object as the last argument to link them to their
            // group. The fifth argument is the hint text kept with the item.
            deviceComboBox.Items.Add(new ComboBoxItem("ME17.9.7.\"VAZ\".ME.E3 (VAZ)", ECUHelper.ECUType.ME17_9_7_VAZ, 0, false, "ECU Type - 17_9_7", group));
            deviceComboBox.Items.Add(new ComboBoxItem("ME17.9.7.\"UAZ\".M (Mos)", ECUHelper.ECUType.ME17_9_7_UAZ_M_E3, 0, false, "ECU Type - 17_9_7", group));
            deviceComboBox.Items.Add(new ComboBoxItem("ME17.9.7.\"UAZ\".ME.E3 (Mos)", ECUHelper.ECUType.ME17_9_7_UAZ_ME_E3, 0, false, "ECU Type - 17_9_7", group));
            deviceComboBox.Items.Add(new ComboBoxItem("ME17.9.7.\"UAZ\".M/ME.E4 (UAZ)", ECUHelper.ECUType.ME17_9_7_UAZ_M_ME_E4, 0, false, "ECU Type - 17_9_7", group));
            // This entry is in the ME17.9.7 group but carries 4 in the third argument, while the
            // other members of that group carry 0.
            deviceComboBox.Items.Add(new ComboBoxItem("Umspritzt (GM)", ECUHelper.ECUType.ME17_9_71, 4, false, "ECU don't have any markings", group));

            //GM
            deviceComboBox.Items.Add(new ComboBoxItem("M7.9.7 (1.8L) OBD (GM)", ECUHelper.ECUType.M7_9_7, 1, false, "ECU Type - M79", null));
            // Passes null as the group argument, so this entry belongs to no header.
            deviceComboBox.Items.Add(new ComboBoxItem("EMS 3132 (GM)", ECUHelper.ECUType.EMS3132, 2, false, "ECU Type - EMS3132", null));
            deviceComboBox.Items.Add(new ComboBoxItem("EMD (GM)", ECUHelper.ECUType.M7_9_8, 3, false, "ECU Type - EMD", null));

            //M74
            group = new ComboBoxItem("--- Bosch M74[.5] ---", ECUHelper.ECUType.GROUP_M74_op5_opCAN, 65535, false, "", null);
            group.GroupItem = true;
            // Unlike the ungrouped entries above, each following member is linked to this header.
            // Headers pass 65535 in the third argument, while members pass small values.
            deviceComboBox.Items.Add(group);
            deviceComboBox.Items.Add(new ComboBoxItem("M9.75 (1.4MI) OBD (GM)", ECUHelper.ECUType.M74_orCAN, 5, false, "ECU Type - M74", group));
            deviceComboBox.Items.Add(new ComboBoxItem("M.9.7.7 (1.4MI) (Audi)", ECUHelper.ECUType.M74_5, 5, false, "ECU Type - M74.5", group));
            deviceComboBox.Items.Add(new ComboBoxItem("M.9.7.7 (1.4MI)/CAN (Audi)", ECUHelper.ECUType.M74_5_CAN, 5, false, "ECU Type - M74.5", group));
            deviceComboBox.Items.Add(new ComboBoxItem("M9.75 (1.4MI) repair (GM)", ECUHelper.ECUType.M74_5_Repair, 5, false, "ECU Type - M74", group));

            //M7.5
            group = new ComboBoxItem("M7.5 (1.2M) OBD (GM)", ECUHelper.ECUType.GROUP_M75, 65535, false, "", null);
            group.GroupItem = true;
            // This header uses the same display text as its first member; the two are told apart
            // only by the group flag and ECU type.
            deviceComboBox.Items.Add(group);
            deviceComboBox.Items.Add(new ComboBoxItem("M7.5 (1.2M) OBD (GM)", ECUHelper.ECUType.M75, 6, false, "ECU Type - M75", group));
            deviceComboBox.Items.Add(new ComboBoxItem("M9.75 - M70.9.9 (1.2M) No protect (GM)", ECUHelper.ECUType.M75_Repair, 6, false, "ECU Type - M75", group));

            //Mikas 12
            group = new ComboBoxItem("Mikas 12 Unprotected (GM)", ECUHelper.ECUType.GROUP_Mikas12, 65535, false, "", null);
            group.GroupItem = true;
            deviceComboBox.Items.Add(group);
            deviceComboBox.Items.Add(new ComboBoxItem("Mikas 12 Unprotected (GM)", ECUHelper.ECUType.Mikas12, 6, false, "ECU Type - Mikas 12", group));
            deviceComboBox.Items.Add(new ComboBoxItem("Mikas 12 repair (GM)", ECUHelper.ECUType.Mikas12_Repair, 6, false, "ECU Type - Mikas 12", group));

            //M8.6
            group = new ComboBoxItem("--- Bosch M8.6 ---", ECUHelper.ECUType.GROUP_M86, 65535, false, "", null);
            group.GroupItem = true;
            // Every header is added and flagged in the same steps as the ones above.
            deviceComboBox.Items.Add(group);
            deviceComboBox.Items.Add(new ComboBoxItem("M8.6 (2.0Ni) Unprotected (GM)", ECUHelper.ECUType.M86_NoProtect, 6, false, "ECU Type - M86", group));
            deviceComboBox.Items.Add(new ComboBoxItem("M8.6 (2.0Ni) Protected (GM)", ECUHelper.ECUType.M86_Protect, 6, false, "ECU Type - M86", group));
            deviceComboBox.Items.Add(new ComboBoxItem("M9.75 - M70.9.9 (1.2M) Protect (GM)", ECUHelper.ECUType.M86_Protect_Repair, 6, false, "ECU Type - M86", group));

            //Delphi
            group = new ComboBoxItem("--- Delphi ---", ECUHelper.ECUType.GROUP_Delphi, 65535, false, "", null);
            group.GroupItem = true;
            deviceComboBox.Items.Add(group);
            deviceComboBox.Items.Add(new ComboBoxItem("MR 140 GU (Delphi)", ECUHelper.ECUType.Delphi_MR140, 7, false, "ECU Type - MR140", group));
            deviceComboBox.Items.Add(new ComboBoxItem("HV 240 (Delphi)", ECUHelper.ECUType.Delphi_HV240, 7, false, "Only for HV240", group));
            deviceComboBox.Items.Add(new ComboBoxItem("Delphi (MR140) repair", ECUHelper.ECUType.Delphi_MR140_Repair, 7, false, "Delphi MR140 repair", group));
            deviceComboBox.Items.Add(new ComboBoxItem("Delphi (HV240) repair", ECUHelper.ECUType.Delphi_HV240_Repair, 7, false, "Delphi HV240 repair", group));
            deviceComboBox.Items.Add(new ComboBoxItem("MT05 (Delphi)", ECUHelper.ECUType.Delphi_MT05_opdot2, 8, false, "Only for MT05", group));
            // This entry and the one above share the same ECU type and the value 8. They differ
            // only in their display and hint text.
            deviceComboBox.Items.Add(new ComboBoxItem("MT05 repair", ECUHelper.ECUType.Delphi_MT05_opdot2, 8, false, "ECU Type - MT05", group));
        }
        #endregion
    }
}
