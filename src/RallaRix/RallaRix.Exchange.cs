/*
 * Runs a stepwise exchange of stored message sequences with a connected controller, one storage at
 * a time. When HandleConnectionState sees a good connection at progress 100, it calls
 * ProcessExchangeStep. That method picks a protocol from the current storage's first item, or else
 * from the connection's protocol type, and passes the storage to the matching Try method. A
 * successful hand-off sets isBusy. A later ProcessSequence(true) then moves storageIndex forward,
 * or finishes the run on the last storage. The methods share exchangeStorages, storageIndex,
 * isBusy, stepStopwatch and pollTimer, and any failure sets exchangeStorages to null, so later
 * steps return at once.
 */
using System;
using System.Windows.Forms;
using System.Linq;
using CarAPILib;
using CarExchangeStorageLib;
using ECUConfiguratorLib;

namespace RallaRix
{
    public partial class RallaRix : Form
    {
        /// <summary>
        /// Sets the status label, start button and device list for each state, then copies progress
        /// into the progress bar, truncated to an int, so 99.9 shows as 99.
        /// </summary>
        private void HandleConnectionState(ConnectionState newConnectionState, double progress)
        {
            string message;
            switch (newConnectionState)
            {
                case ConnectionState.Connecting:
                    statusLabel.Text = "connecting...";
                    ResetEntryValues();
                    break;
                case ConnectionState.ConnectionOK:
                    statusLabel.Text = "OK!";
                    StartButton.Text = StringResources.StringLookup.GetString(14552);
                    deviceComboBox.Enabled = false;
                    // With no ecuHelper the check is skipped. If OnECUConnected rejects the
                    // connection, the device is disconnected and the message, if any, is shown.
                    // The return also skips the progress bar update and the exchange start.
                    if (ecuHelper != null && !ecuHelper.OnECUConnected(out message))
                    {
                        DisconnectDevice();
                        if (!string.IsNullOrEmpty(message))
                            MessageBox.Show(message);
                        return;
                    }
                    // The exchange begins only when progress is exactly 100, compared as a double.
                    if (progress == 100)
                        ProcessExchangeStep();
                    break;
                case ConnectionState.Connected_AutoDetected:
                    statusLabel.Text = "n/a";
                    break;
                case ConnectionState.Connected_ManualPort:
                    statusLabel.Text = "manual";
                    break;
                case ConnectionState.ConnectionFailed:
                    statusLabel.Text = "connection failed!";
                    break;
                case ConnectionState.DisconnectedAutomatically:
                    statusLabel.Text = "looking for COM port...";
                    break;
                case ConnectionState.DisconnectedManually:
                    statusLabel.Text = "n/a";
                    StartButton.Text = StringResources.StringLookup.GetString(14702);
                    deviceComboBox.Enabled = true;
                    break;
            }

            progressBar.Value = (int)progress;
        }

        private void ProcessExchangeStep()
        {
            if (exchangeStorages == null)
                return;
            if (exchangeStorages.Count == 0)
                return;
            // isBusy blocks a second send while a storage is still being processed; only
            // ProcessSequence and the failure path below clear it.
            if (isBusy)
                return;
            // An empty storage sends nothing and shows no error.
            if (exchangeStorages[storageIndex].count == 0)
                return;

            // The stopwatch restarts only at the first storage, so it measures the whole run
            // rather than one step.
            if (storageIndex == 0)
            {
                stepStopwatch.Reset();
                stepStopwatch.Start();
            }
            pollTimer.Enabled = true;

            // Only the first item of the storage chooses the protocol; a script item is unwrapped
            // to the exchange data it holds.
            CarExchangeStorageLib.IExchangeData sendData = exchangeStorages[storageIndex].get_Items(0u);
            if (Packet_PacketType.PacketType_Script == sendData.Type)
                sendData = (sendData as CarExchangeStorageLib.IScriptableExchangeData).exchangeData;

            bool success = false;
            if (sendData != null)
            {
                Packet_PacketType packetType = sendData.Type;
                // Any other packet type leaves success false and takes the failure path below.
                if (packetType == Packet_PacketType.PacketType_KWP2000)
                    success = TryKwp2000Exchange();
                else if (packetType == Packet_PacketType.PacketType_ISOTP)
                    success = TryIsoTpExchange();
            }
            else
            {
                // With no item data, the connection's own protocol type decides. CAN sends nothing
                // and so counts as a failure.
                switch (connectionControl.ProtocolType)
                {
                    case ProtocolType.ProtocolType_KWP2000:
                        success = TryKwp2000Exchange();
                        break;
                    case ProtocolType.ProtocolType_CAN:
                        break;
                    case ProtocolType.ProtocolType_ISOTP:
                        success = TryIsoTpExchange();
                        break;
                    case ProtocolType.ProtocolType_Script:
                        success = TryScriptExchange();
                        break;
                }
            }

            if (success)
            {
                // Shows progress through the storages, counting from one: storageIndex 0 of 3
                // shows "1 / 3".
                hintLabel.Text = (storageIndex + 1) + " / " + exchangeStorages.Count;
                isBusy = true;
                return;
            }

            // Failure stops timing, reports which storage failed and drops the storage list.
            // storageIndex is not changed here.
            StopTiming();
            // An empty LastError adds nothing to the message; otherwise " with type " and the
            // error text are appended.
            string lastError = (string)carApiUtilities.LastError;
            MessageBox.Show(string.Concat(new object[]
            {
                "Terminate the Setup Exchange?\nMessage #",
                storageIndex + 1,
                " of ",
                exchangeStorages.Count,
                lastError == "" ? "" : " with type " + lastError
            }));
            exchangeStorages = null;
            isBusy = false;
        }

        private bool TryKwp2000Exchange()
        {
            // Both casts throw if connectionControl does not implement the KWP2000 interfaces. The
            // controller and tester IDs come from the same object.
            IKWP2000 kwp2000 = (IKWP2000) connectionControl;
            IKWP2000Exchange exchange = (IKWP2000Exchange) connectionControl.Exchange;
            // The storage is cast between the two libraries' IExchangeStorage interfaces.
            return exchange.ProcessSequence((CarAPILib.IExchangeStorage)exchangeStorages[storageIndex],
                "Unable to Connect to the Controller using KWP2000.", false, kwp2000.ecuID, kwp2000.TesterID);
        }

        private bool TryIsoTpExchange()
        {
            IISO15765 iso15765 = (IISO15765) connectionControl;
            IISOTP exchange = (IISOTP) connectionControl.Exchange;
            return exchange.ProcessSequence((CarAPILib.IExchangeStorage)exchangeStorages[storageIndex],
                "Unable to Connect to the Controller using ISOTP.", false, iso15765.ecuID, iso15765.TesterID);
        }

        private bool TryScriptExchange()
        {
            // Unlike the other two Try methods, the script exchange passes no controller or tester
            // IDs.
            IScript script = (IScript) connectionControl;
            IScriptExchange exchange = (IScriptExchange) connectionControl.Exchange;
            return exchange.ProcessSequence((CarAPILib.IExchangeStorage)exchangeStorages[storageIndex],
                "Unable to Connect to the Controller using ISO15765.", false);
        }

        private void BeginStepUpdate(CarAPILib.IExchangeStorage exchangeData, object exchangedType, uint sequenceIndex,
            uint sequenceSize)
        {
            // The handler carries the step position and this form, and its update runs later on
            // the UI thread through BeginInvoke. An empty exchangedType posts nothing.
            SequenceStepHandler handler = new SequenceStepHandler();
            handler.currentStepIndex = sequenceIndex;
            handler.sequenceSize = sequenceSize;
            handler.Owner = this;
            if (!"".Equals((string) exchangedType))
            {
                BeginInvoke(new MethodInvoker(handler.UpdateStepProgress));
            }
        }

        private void ReportCompletion(CarAPILib.IExchangeStorage exchangeData, object exchangedType, bool succeeded)
        {
            // As in BeginStepUpdate, the result is posted to the UI thread unless exchangedType is
            // an empty string.
            ResultHandler handler = new ResultHandler();
            handler.succeeded = succeeded;
            handler.Owner = this;
            if (!"".Equals((string) exchangedType))
                BeginInvoke(new MethodInvoker(handler.NotifyResult));
        }

        private void UpdateProgress(uint stepIndex, uint stepCount)
        {
            // Example: step 3 of 8 gives 3 * 100 / 8 = 37 with integer division. stepCount
            // must be non-zero.
            int percent = (int)(stepIndex * 100U / stepCount);
            progressBar.Value = percent;
            statusLabel.Text = $"{percent}% done (Message {stepIndex} / {stepCount})";
        }

        /// <summary>
        /// submit true means the current storage succeeded; false takes the failure path after the
        /// if block.
        /// </summary>
        private void ProcessSequence(bool submit)
        {
            if (submit)
            {
                if (exchangeStorages != null)
                {
                    // This advances to the next storage without sending it. Example: with Count 3,
                    // storageIndex 1 becomes 2, and at storageIndex 2 the sequence finishes. A later
                    // ProcessExchangeStep call sends the next step once isBusy is false.
                    if (exchangeStorages.Count - 1 > storageIndex)
                    {
                        ++storageIndex;
                        isBusy = false;
                        return;
                    }

                    // The last storage has finished, so state is cleared and timing is stopped
                    // before the completion message.
                    exchangeStorages = null;
                    isBusy = false;
                    hintLabel.Text = "";
                    stepStopwatch.Stop();
                    pollTimer.Enabled = false;
                    StopTiming();
                    MessageBox.Show("End of exchange completion.");
                    return;
                }

                // When no storage list is left, a success still clears state and shows the
                // completion message.
                exchangeStorages = null;
                isBusy = false;
                hintLabel.Text = "";
                StopTiming();
                MessageBox.Show("End of exchange completion.");
                return;
            }

            // Failure path. With no storage list, a looked-up message plus any LastError is shown.
            // Otherwise the user is asked whether to end the exchange, and the state is cleared
            // either way.
            StopTiming();
            string lastError = (string)carApiUtilities.LastError;
            if (exchangeStorages == null)
            {
                MessageBox.Show(StringResources.StringLookup.GetString(14896) +
                    (lastError == "" ? "" : " with type " + lastError));
            }
            else if (DialogResult.Yes == MessageBox.Show(
                $"Terminate the Setup Exchange?\nMessage #{storageIndex + 1} of {exchangeStorages.Count}{(lastError == "" ? "" : " with type " + lastError)} remaining.",
                "ALERT", MessageBoxButtons.YesNo))
            {
                // Answering Yes opens a modal Service dialog on the same connection before the
                // state is cleared.
                var service = new Service(true, connectionControl);
                service.ShowDialog();
            }

            exchangeStorages = null;
            isBusy = false;
            hintLabel.Text = "";
        }

        private void StopTiming()
        {
            // Stop keeps the elapsed time; only the Reset in ProcessExchangeStep clears it.
            stepStopwatch.Stop();
            pollTimer.Enabled = false;
        }
    }
}
