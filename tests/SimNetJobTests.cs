/*
 * Tests each job of the library by sending messages and network events in through SimBus, either
 * directly or through the base class's Claim, AddCompass and RunSelection helpers. The tests then
 * watch the data source's packet and address events and the selection's lists, selections and
 * events. Each test gets a new data source and selection, and tests run one at a time, so no other
 * test changes the counters.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Welmelio.Nmea2000;
using Welmelio.Pgn;
using Xunit;

namespace Welmelio.SimNet.Tests
{
    /// <summary>
    /// One test for each job of the library.
    /// </summary>
    public class SimNetJobTests : SimNetTestBase
    {
        [Fact]
        public void Receive_MessagesOfEachTransportReachTheirEvent()
        {
            List<string> received = new List<string>();
            _dataSource.SinglePacketReceived += (sender, e) => received.Add("single " + Describe(e));
            _dataSource.FastPacketReceived += (sender, e) => received.Add("fast " + Describe(e));
            _dataSource.MultiPacketReceived += (sender, e) => received.Add("multi " + Describe(e));

            // Payloads of 8, 43 and 300 bytes are expected to arrive as single, fast and multi
            // packet, in that order; the assertion right after the calls also requires each event
            // to have fired before its Receive returned.
            SimBus.Receive(20, 127250, new byte[8]);
            SimBus.Receive(21, 129029, new byte[43]);
            SimBus.Receive(22, 130820, new byte[300]);

            Assert.Equal(new[] { "single 127250 20 8", "fast 129029 21 43", "multi 130820 22 300" }, received);
        }

        [Fact]
        public void Send_RaisesSentEventFromOwnAddress()
        {
            List<string> sent = new List<string>();
            _dataSource.SinglePacketSent += (sender, e) => sent.Add("single " + Describe(e));
            _dataSource.FastPacketSent += (sender, e) => sent.Add("fast " + Describe(e));
            // This is read before sending because each sent message is expected to carry the data
            // source's own address as its source.
            byte own = _dataSource.Nmea2000Address;

            _dataSource.SendPgn(PgnFactory.GetPgnAndParse(127250, new byte[8]), 255);
            // A 20-byte 126996 payload is expected on the fast-packet path, while the 8-byte
            // 127250 above goes out as a single packet.
            _dataSource.SendPgn(PgnFactory.GetPgnAndParse(126996, new byte[20]), 255);

            Assert.Equal(new[] { "single 127250 " + own + " 8", "fast 126996 " + own + " 20" }, sent);
        }

        [Fact]
        public void OwnAddress_LowerNameTakesItAndHigherNameDoesNot()
        {
            int changes = 0;
            _dataSource.Nmea2000AddressChanged += (sender, e) => changes++;
            byte own = _dataSource.Nmea2000Address;

            // An all-FF name cannot be lower than the stack's own name, so the stack keeps its
            // address and raises no change.
            Claim(own, "FF-FF-FF-FF-FF-FF-FF-FF");
            Assert.Equal(0, changes);
            Assert.Equal(own, _dataSource.Nmea2000Address);

            // A lower name wins the address, so the stack moves to another address and raises the
            // event exactly once.
            Claim(own, "00-00-00-00-00-00-00-01");
            Assert.Equal(1, changes);
            Assert.NotEqual(own, _dataSource.Nmea2000Address);

            // A disposed source selection leaves the data source's address changes in place.
            _selection.Dispose();
            // The claim targets the new own address, and a second move shows that the data source
            // still answers claims after the selection is disposed.
            Claim(_dataSource.Nmea2000Address, "00-00-00-00-00-00-00-01");
            Assert.Equal(2, changes);
        }

        [Fact]
        public void Devices_ClaimVerifiesAndSilenceTimesOut()
        {
            List<INmea2000Device> verified = new List<INmea2000Device>();
            _selection.DeviceManager.DeviceVerified += (sender, e) => verified.Add(e.Device);
            // DeviceTimeout only follows a stretch of silence, so the test waits on an event for
            // at most EventWait instead of checking at once.
            using (ManualResetEventSlim timedOut = new ManualResetEventSlim())
            {
                _selection.DeviceManager.DeviceTimeout += (sender, e) => timedOut.Set();

                Claim(CompassAddress, CompassId);

                INmea2000Device device = Assert.Single(_selection.DeviceManager.GetDevicesVerified());
                Assert.Equal(CompassId, device.Nmea2000Name);
                Assert.Equal(CompassAddress, device.Nmea2000Address);
                // DeviceVerified must carry the same instance that the list returns.
                Assert.Same(device, Assert.Single(verified));
                Assert.True(timedOut.Wait(EventWait), "no DeviceTimeout");
                Assert.Empty(_selection.DeviceManager.GetDevicesVerified());
            }
        }

        [Fact]
        public void Lists_DeviceIsListedForTheDataItSends()
        {
            int compassChanges = 0;
            _selection.DataSourcesChangedCompass += (sender, e) => compassChanges++;

            AddCompass();

            // Rows hold the name in column 0 and the address as a decimal string in column 1; the
            // compass appears only under the kind of data it sent.
            string[,] compasses = _selection.GetDevicesCompass();
            Assert.Equal(1, compasses.GetLength(0));
            Assert.Equal(CompassId, compasses[0, 0]);
            Assert.Equal(CompassAddress.ToString(), compasses[0, 1]);
            Assert.Equal(0, _selection.GetDevicesPosition().GetLength(0));
            Assert.Equal(1, compassChanges);
        }

        [Fact]
        public void Selection_SelectsListedDeviceAndRejectsOthers()
        {
            AddCompass();
            byte[] productInformation = new byte[134];
            // The padded 32-byte text starts at offset 4 of a 134-byte payload, and the assertion
            // below expects only its leading word as the tag.
            System.Text.Encoding.ASCII.GetBytes("HDG100 Heading sensor".PadRight(32)).CopyTo(productInformation, 4);
            SimBus.Receive(CompassAddress, 126996, productInformation);

            _selection.SetSelectedDataSource(CompassId, DataSources.Compass);

            Assert.Equal(CompassId, _selection.GetSelectedDataSource(DataSources.Compass));
            Assert.Equal("HDG100", _selection.GetSelectedDataSourceTag(DataSources.Compass));
            // These are three failures: an unknown name, a listed device asked for a kind it does
            // not send, and a combined flag value in place of a single kind.
            Assert.Throws<DataSourceNotFoundException>(() => _selection.SetSelectedDataSource("00-00-00-00-00-00-00-00", DataSources.Compass));
            Assert.Throws<DataSourceMismatchException>(() => _selection.SetSelectedDataSource(CompassId, DataSources.Depth));
            Assert.Throws<ArgumentOutOfRangeException>(() => _selection.SetSelectedDataSource(CompassId, DataSources.Compass | DataSources.Depth));
        }

        [Fact]
        public void AutomaticSelection_ReportsProgressAndSelectsTheCompass()
        {
            // With nothing on the bus, automatic selection still completes but reports NoSources.
            RunSelection(_selection.StartAutoSourceSelection);
            Assert.True(_selection.NoSources);

            AddCompass();
            int started = 0;
            List<int> progress = new List<int>();
            _selection.AutoSourceSelectionStarted += (sender, e) => started++;
            _selection.AutoSourceSelectionProgressChanged += (sender, e) => progress.Add(e.ProgressPercentage);

            RunSelection(_selection.StartAutoSourceSelection);

            Assert.Equal(1, started);
            Assert.NotEmpty(progress);
            // Progress must rise strictly, so a repeated percentage also fails.
            for (int i = 1; i < progress.Count; i++)
            {
                Assert.True(progress[i] > progress[i - 1]);
            }
            Assert.Equal(CompassId, _selection.GetSelectedDataSource(DataSources.Compass));
            Assert.False(_selection.NoSources);
        }

        [Fact]
        public void Resets_GlobalClearsSelectionsAndLocalSelectsAgain()
        {
            AddCompass();
            _selection.SetSelectedDataSource(CompassId, DataSources.Compass);
            int globalResets = 0;
            _selection.GlobalReset += (sender, e) => globalResets++;

            RunSelection(_selection.ClearGlobalSourceSelections);
            Assert.Equal(1, globalResets);
            Assert.Equal("", _selection.GetSelectedDataSource(DataSources.Compass));

            // The local reset selects again from the devices still known, so the compass returns
            // without a new claim.
            RunSelection(_selection.ClearAndResetLocalSourceSelections);
            Assert.Equal(CompassId, _selection.GetSelectedDataSource(DataSources.Compass));
        }

        [Fact]
        public void NetworkEvents_RaiseGlobalResetAndAutoSelectionStarted()
        {
            int globalResets = 0;
            int started = 0;
            _selection.GlobalReset += (sender, e) => globalResets++;
            _selection.AutoSourceSelectionStarted += (sender, e) => started++;

            // Events raised by another device reach the selection before SimBusEvent returns, so
            // each counter is checked right after.
            SimBus.SimBusEvent((ushort)SimNetDllImport.EventFromNetId.GlobalReset);
            SimBus.SimBusEvent((ushort)SimNetDllImport.EventFromNetId.AutoSourceSelectionInitiliseWait);

            Assert.Equal(1, globalResets);
            Assert.Equal(1, started);

            // A disposed source selection hears no more network events.
            _selection.Dispose();
            // After Dispose the selection no longer handles network events, so the count stays at
            // 1.
            SimBus.SimBusEvent((ushort)SimNetDllImport.EventFromNetId.GlobalReset);
            Assert.Equal(1, globalResets);
        }

        private static string Describe(Nmea2000PgnEventArgs e)
        {
            // Builds "pgn source length", the form the expected strings in the transport tests
            // use.
            return e.Pgn.PgnData.Pgn + " " + e.Pgn.SourceAddress + " " + e.Pgn.PgnData.GetBuffer().Length;
        }
    }
}
