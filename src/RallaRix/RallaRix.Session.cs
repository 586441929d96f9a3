using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using CarAPILib;
using ECUConfiguratorLib;

namespace RallaRix
{
    public partial class RallaRix : Form
    {
        private void CompleteInitialization()
        {
            carApiUtilities = new CarAPIUtilities.CarAPIUtilities();
            // Selects the type saved on the last run, once the list is filled.
            FillItems();
            IsReady = true;
        }

        /// <summary>
        /// The protocol's response parameters; the stand-in protocol has no parameter groups, so
        /// this yields none.
        /// </summary>
        private IEnumerable<IResponseParameter> ResponseParameters()
        {
            // As an iterator, this reads the protocol only when enumeration starts, and each
            // enumeration walks the protocol held at that time. OnEcuDisconnecting therefore
            // reaches the parameters present then, which need not be those OnEcuConnected saw.
            IProtocol protocol = (IProtocol)carApiUtilities.protocolManager.Protocol;
            IExchangeGroupsList groups = (IExchangeGroupsList)((IParameters)protocol.Parameters).GroupsList;
            IExchangeGroup group = (IExchangeGroup)groups.GetGroupByName("Response");
            if (group == null)
                yield break;
            IExchangeUnitsList units = (IExchangeUnitsList)group.UnitsList;
            // A count of 0 yields nothing.
            for (uint unitIndex = 0; unitIndex < units.count; ++unitIndex)
            {
                IExchangeUnit unit = (IExchangeUnit)units.get_Items(unitIndex);
                for (uint index = 0; index < unit.count; ++index)
                    yield return (IResponseParameter)unit.get_Items(index);
            }
        }

        /// <summary>
        /// Pairs with OnEcuDisconnecting. Running it twice without a disconnect in between adds
        /// every handler twice, so each event is handled twice.
        /// </summary>
        private void OnEcuConnected()
        {
            ((_IConnectionControlEvents_Event)connectionControl).OnChangeConnectionState += ReportConnectionProgress;
            ((_ISequenceExecutorEvents_Event)sequenceExecutor).OnSequenceStep += BeginStepUpdate;
            ((_ISequenceExecutorEvents_Event)sequenceExecutor).OnSequenceComplete += ReportCompletion;
            foreach (IResponseParameter parameter in ResponseParameters())
            {
                // The entry's key is the parameter's tag, so SetEntryValue finds it again.
                int key = entries.Count;
                parameter.tag = key;
                parameter.AddListener(this);
                ((_IResponseParameterEvents_Event)parameter).OnChangeValue += SetEntryValue;
                EcuSession entry = new EcuSession();
                entry.Response = new Label();
                entry.Response.Tag = (string)parameter.Abbreviation;
                // Keys come from entries.Count, so they depend on the entries already present.
                // After ClearControls, numbering restarts at 0.
                entries[key] = entry;
            }
        }

        private void OnEcuDisconnecting()
        {
            ((_IConnectionControlEvents_Event)connectionControl).OnChangeConnectionState -= ReportConnectionProgress;
            ((_ISequenceExecutorEvents_Event)sequenceExecutor).OnSequenceStep -= BeginStepUpdate;
            ((_ISequenceExecutorEvents_Event)sequenceExecutor).OnSequenceComplete -= ReportCompletion;
            foreach (IResponseParameter parameter in ResponseParameters())
            {
                // The Listened check keeps RemoveListener from running for a parameter that has no
                // listener.
                if (parameter.Listened)
                    parameter.RemoveListener(this);
                ((_IResponseParameterEvents_Event)parameter).OnChangeValue -= SetEntryValue;
            }
        }

        private void UpdateControls()
        {
            // The type list stays locked while connected; the disconnect report unlocks it.
            deviceComboBox.Enabled = false;
            UpdateSummary();
        }

        private void ClearControls()
        {
            progressBar.Value = 0;
            statusLabel.Text = "n/a";
            hintLabel.Text = "";
            entries.Clear();
            // An empty summary blanks the txtVIN element in the help page.
            ShowSummary("");
        }

        private void RefreshSummary()
        {
            UpdateSummary();
        }

        private void ShowSummary(string summary)
        {
            SetElementValue(summary);
        }

        private void SelectManualPage(ComboBoxItem item)
        {
            LoadSelectedItem(item);
        }

        private void UpdateItemInfo(ComboBoxItem item)
        {
            itemInfoLabel.Text = item == null ? "" : item.HelpPath;
        }

        /// <summary>
        /// Opens the manual's first page when no type is selected (a selected type's page is
        /// loaded by SelectManualPage). It does not wait for the page.
        /// </summary>
        private void NavigateManual()
        {
            if (deviceComboBox.SelectedItem != null)
                return;
            helpBrowser.Navigate(StringResources.StringLookup.GetString(15324)
                + Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), StringResources.StringLookup.GetString(15356))));
        }

        /// <summary>
        /// A null argument counts as empty, so the result is never null.
        /// </summary>
        private static string ConcatStrings(string first, string second)
        {
            return String.Concat(first, second);
        }

        public partial class ComboBoxItem
        {
            public ComboBoxItem(string text, object value, ushort licenseIndex, bool permanentlyAvailable, string helpPath, ComboBoxItem parent)
            {
                Text = text;
                Value = value;
                LicenseIndex = licenseIndex;
                PermanentlyAvailable = permanentlyAvailable;
                HelpPath = helpPath;
                Parent = parent;
            }

            public bool GroupItem { get => groupItem; set => groupItem = value; }

            public override string ToString()
            {
                return Text;
            }
        }

        /// <summary>
        /// Because this is a struct, reading an entry from entries gives a copy. A changed field
        /// must be stored back.
        /// </summary>
        internal struct EcuSession
        {
            public Label Response;
            public object Payload;
        }

        /// <summary>
        /// This class and the three below carry an event's arguments, so the call fits a
        /// parameterless delegate such as MethodInvoker.
        /// </summary>
        class ConnectionProgress
        {
            public RallaRix Owner;
            public ConnectionState connectionState;
            public double progress;

            public void ReportProgress()
            {
                Owner.HandleConnectionState(connectionState, progress);
            }
        }

        class SequenceStepHandler
        {
            public RallaRix Owner;
            public uint currentStepIndex;
            public uint sequenceSize;

            public void UpdateStepProgress()
            {
                Owner.UpdateProgress(currentStepIndex, sequenceSize);
            }
        }

        class ResultHandler
        {
            public RallaRix Owner;
            public bool succeeded;

            public void NotifyResult()
            {
                Owner.ProcessSequence(succeeded);
            }
        }

        class ComboBoxSelectionHandler
        {
            public RallaRix Owner;
            public object sender;

            /// <summary>
            /// SelectedItem is read when this runs, not when the handler is made. sender must be a
            /// ComboBox, or the cast throws.
            /// </summary>
            public void ApplySelection()
            {
                Owner.OnItemSelected(((ComboBox)sender).SelectedItem);
            }
        }
    }
}
