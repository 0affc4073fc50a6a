/*
 * Drives the NMEA 2000 stack from a console. Main calls SimNetDllImport.InitTasks, builds a source
 * selection, takes the shared data source and hooks a printing handler to each of their events. It
 * then feeds each line of standard input, split into words, to RunCommand, whose switch injects
 * bus traffic, sends PGNs, lists or selects sources, or starts a selection. Commands that start a
 * selection block in WaitForSelection on a shared reset event, which the SourceSelectionCompleted
 * handler sets. A failing command prints its exception and the loop goes on; when input ends both
 * objects are disposed.
 */
using System;
using System.Threading;
using Welmelio.Nmea2000;
using Welmelio.Pgn;

namespace Welmelio.SimNet.Example
{
    /// <summary>
    /// Plays the host program: starts the stack, prints every event of the source selection and a
    /// data source, and runs the commands read from standard input, one a line.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// WaitForSelection waits at most this long, 30 s, for SourceSelectionCompleted before it
        /// prints a message and returns.
        /// </summary>
        private const int SelectionWaitInMilliseconds = 30000;
        /// <summary>
        /// Starts unsignalled; the completion handler sets it and WaitForSelection resets it before
        /// each start.
        /// </summary>
        private static readonly ManualResetEvent _selectionCompleted = new ManualResetEvent(false);

        /// <summary>
        /// Runs the commands until the input ends.
        /// </summary>
        public static void Main()
        {
            // Called before the selection and the data source are created.
            SimNetDllImport.InitTasks();
            NavsuiteSourceSelection sourceSelection = new NavsuiteSourceSelection();
            INmea2000DataSource dataSource = Nmea2000SimNetDllDataSource.SimnetDllNmea2000Interface;
            PrintEvents(sourceSelection, dataSource);
            string line;
            // ReadLine returns null at end of input, which ends the loop; a blank line splits into
            // zero words and is skipped by the check below.
            while ((line = Console.ReadLine()) != null)
            {
                // RemoveEmptyEntries keeps repeated spaces from making empty words, so "rx 12
                // 127250 00FF" still gives four words.
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    if (words.Length > 0)
                    {
                        RunCommand(words, sourceSelection, dataSource);
                    }
                }
                catch (Exception e)
                {
                    // A missing word throws IndexOutOfRangeException and a bad number throws
                    // FormatException or OverflowException; each is printed here and the next line
                    // is read.
                    Console.WriteLine("{0}: {1}", e.GetType().Name, e.Message);
                }
            }
            // INmea2000DataSource declares no Dispose, so the data source is disposed through a
            // cast.
            sourceSelection.Dispose();
            ((IDisposable)dataSource).Dispose();
        }

        private static void PrintEvents(NavsuiteSourceSelection sourceSelection, INmea2000DataSource dataSource)
        {
            dataSource.SinglePacketReceived += (sender, e) => PrintPgn("single packet received", e);
            dataSource.SinglePacketSent += (sender, e) => PrintPgn("single packet sent", e);
            dataSource.FastPacketReceived += (sender, e) => PrintPgn("fast packet received", e);
            dataSource.FastPacketSent += (sender, e) => PrintPgn("fast packet sent", e);
            dataSource.MultiPacketReceived += (sender, e) => PrintPgn("multi packet received", e);
            dataSource.MultiPacketSent += (sender, e) => PrintPgn("multi packet sent", e);
            // Nmea2000AddressChanged carries plain EventArgs, so the new address is read from the
            // data source when the handler runs.
            dataSource.Nmea2000AddressChanged += (sender, e) => Console.WriteLine("address changed to {0}", dataSource.Nmea2000Address);
            sourceSelection.AutoSourceSelectionStarted += (sender, e) => Console.WriteLine("auto source selection started");
            sourceSelection.AutoSourceSelectionProgressChanged += (sender, e) => Console.WriteLine("auto source selection {0} %", e.ProgressPercentage);
            sourceSelection.SourceSelectionCompleted += (sender, e) =>
            {
                Console.WriteLine("source selection completed");
                // Fires on any completion, including one no command started; only WaitForSelection
                // clears it again.
                _selectionCompleted.Set();
            };
            sourceSelection.GlobalReset += (sender, e) => Console.WriteLine("global reset");
            sourceSelection.DataSourcesChangedCompass += (sender, e) => Console.WriteLine("data sources changed: Compass");
            sourceSelection.DataSourcesChangedWaterSpeed += (sender, e) => Console.WriteLine("data sources changed: WaterSpeed");
            sourceSelection.DataSourcesChangedPosition += (sender, e) => Console.WriteLine("data sources changed: Position");
            sourceSelection.DataSourcesChangedWindApparent += (sender, e) => Console.WriteLine("data sources changed: WindApparent");
            sourceSelection.DataSourcesChangedWindCalculated += (sender, e) => Console.WriteLine("data sources changed: WindCalculated");
            sourceSelection.DataSourcesChangedDepth += (sender, e) => Console.WriteLine("data sources changed: Depth");
            sourceSelection.DataSourcesChangedTemperature += (sender, e) => Console.WriteLine("data sources changed: Temperature");
            sourceSelection.DataSourcesChangedEnvironment += (sender, e) => Console.WriteLine("data sources changed: Environment");
            sourceSelection.DataSourcesChangedDistanceLog += (sender, e) => Console.WriteLine("data sources changed: DistanceLog");
        }

        private static void PrintPgn(string kind, Nmea2000PgnEventArgs e)
        {
            // The data prints as uppercase hex with no separators; bytes 0x01, 0xAB print as
            // "01AB".
            Console.WriteLine("{0}: PGN {1} from {2} to {3} data {4}", kind, e.Pgn.PgnData.Pgn, e.Pgn.SourceAddress, e.Pgn.DestinationAddress, Convert.ToHexString(e.Pgn.PgnData.GetBuffer()));
        }

        private static void RunCommand(string[] words, NavsuiteSourceSelection sourceSelection, INmea2000DataSource dataSource)
        {
            switch (words[0])
            {
                case "rx":
                    // Form "rx source pgn hexdata": "rx 12 127250 00FF" injects PGN 127250 from
                    // address 12 with data {0x00, 0xFF}. A source over 255 throws
                    // OverflowException.
                    SimBus.Receive(byte.Parse(words[1]), uint.Parse(words[2]), Convert.FromHexString(words[3]));
                    break;
                case "event":
                    // Form "event name": the name must match an EventFromNetId member exactly
                    // (case-sensitive), or be a number; the value is then cast to ushort.
                    SimBus.SimBusEvent((ushort)Enum.Parse<SimNetDllImport.EventFromNetId>(words[1]));
                    break;
                case "tx":
                    // Form "tx destination pgn hexdata": the address comes first here, as the
                    // destination, unlike rx where it is the source.
                    dataSource.SendPgn(PgnFactory.GetPgnAndParse(uint.Parse(words[2]), Convert.FromHexString(words[3])), byte.Parse(words[1]));
                    break;
                case "devices":
                    foreach (INmea2000Device device in sourceSelection.DeviceManager.GetDevicesVerified())
                    {
                        Console.WriteLine("{0} at {1}: {2}", device.Nmea2000Name, device.Nmea2000Address, device.DataSource);
                    }
                    break;
                case "list":
                    // Form "list kind": kind must be one of the nine names GetDevices maps; each
                    // row is the device name and its address.
                    string[,] rows = GetDevices(sourceSelection, words[1]);
                    for (int i = 0; i < rows.GetLength(0); i++)
                    {
                        Console.WriteLine("{0} at {1}", rows[i, 0], rows[i, 1]);
                    }
                    break;
                case "select":
                    // Form "select name kind": name is the hyphenated NAME string printed by
                    // devices or list.
                    sourceSelection.SetSelectedDataSource(words[1], Enum.Parse<DataSources>(words[2]));
                    break;
                case "selected":
                    DataSources kind = Enum.Parse<DataSources>(words[1]);
                    // The values are quoted so that an empty selection or tag still shows.
                    Console.WriteLine("selected {0}: '{1}' tag '{2}'", kind, sourceSelection.GetSelectedDataSource(kind), sourceSelection.GetSelectedDataSourceTag(kind));
                    break;
                case "auto":
                    WaitForSelection(sourceSelection.StartAutoSourceSelection);
                    break;
                case "reset":
                    // Any second word other than "global" picks the local reset; both block like
                    // auto until completion or the timeout.
                    WaitForSelection(words[1] == "global" ? sourceSelection.ClearGlobalSourceSelections : sourceSelection.ClearAndResetLocalSourceSelections);
                    break;
                case "nosources":
                    Console.WriteLine("no sources: {0}", sourceSelection.NoSources);
                    break;
                case "wait":
                    // Form "wait ms": pauses reading input so events from earlier commands can
                    // print; a value below -1 throws ArgumentOutOfRangeException.
                    Thread.Sleep(int.Parse(words[1]));
                    break;
                default:
                    Console.WriteLine("unknown command {0}", words[0]);
                    break;
            }
        }

        /// <summary>
        /// Maps a kind word to its device-list getter; DataSources has more members than these
        /// nine, and any other word throws ArgumentException, which Main prints.
        /// </summary>
        private static string[,] GetDevices(NavsuiteSourceSelection sourceSelection, string kind)
        {
            switch (kind)
            {
                case "Compass": return sourceSelection.GetDevicesCompass();
                case "WaterSpeed": return sourceSelection.GetDevicesWaterSpeed();
                case "Position": return sourceSelection.GetDevicesPosition();
                case "WindApparent": return sourceSelection.GetDevicesWindApparent();
                case "WindCalculated": return sourceSelection.GetDevicesWindCalculated();
                case "Depth": return sourceSelection.GetDevicesDepth();
                case "Temperature": return sourceSelection.GetDevicesTemperature();
                case "Environment": return sourceSelection.GetDevicesEnvironment();
                case "DistanceLog": return sourceSelection.GetDevicesDistanceLog();
                default: throw new ArgumentException("no device list for " + kind);
            }
        }

        private static void WaitForSelection(Action start)
        {
            // Resetting before start matters: if start raises SourceSelectionCompleted before
            // WaitOne is reached, the set is still seen, whereas a reset after start would lose
            // it.
            _selectionCompleted.Reset();
            start();
            // WaitOne returns false when the 30 s pass without a set.
            if (!_selectionCompleted.WaitOne(SelectionWaitInMilliseconds))
            {
                Console.WriteLine("source selection did not complete");
            }
        }
    }
}
