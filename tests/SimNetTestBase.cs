using System;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Welmelio.SimNet.Tests
{
    /// <summary>
    /// Starts the stack and the library as the host program does, with the other devices played
    /// through the stand-in's bus side, and disposes them after each test.
    /// </summary>
    public abstract class SimNetTestBase : IDisposable
    {
        protected const uint IsoAddressClaimPgn = 60928;
        protected const uint HeadingPgn = 127250;
        protected const string CompassId = "01-02-03-04-05-06-07-08";
        protected const byte CompassAddress = 10;
        protected static readonly TimeSpan EventWait = TimeSpan.FromSeconds(15);

        protected readonly NavsuiteSourceSelection _selection;
        protected readonly Nmea2000SimNetDllDataSource _dataSource;

        protected SimNetTestBase()
        {
            SimNetDllImport.InitTasks();
            _selection = new NavsuiteSourceSelection();
            _dataSource = new Nmea2000SimNetDllDataSource();
        }

        public void Dispose()
        {
            _selection.Dispose();
            _dataSource.Dispose();
        }

        protected static void Claim(byte address, string name)
        {
            SimBus.Receive(address, IsoAddressClaimPgn, Convert.FromHexString(name.Replace("-", "")));
        }

        /// <summary>
        /// A compass at CompassAddress that claims its address and sends a heading.
        /// </summary>
        protected static void AddCompass()
        {
            Claim(CompassAddress, CompassId);
            SimBus.Receive(CompassAddress, HeadingPgn, new byte[] { 0, 0x10, 0x27, 0, 0, 0, 0, 0xFC });
        }

        /// <summary>
        /// Runs a source selection step and waits, bounded, until it completes.
        /// </summary>
        protected void RunSelection(Action start)
        {
            using (ManualResetEventSlim completed = new ManualResetEventSlim())
            {
                EventHandler onCompleted = (sender, e) => completed.Set();
                _selection.SourceSelectionCompleted += onCompleted;
                start();
                Assert.True(completed.Wait(EventWait), "source selection did not complete");
                _selection.SourceSelectionCompleted -= onCompleted;
            }
        }
    }
}
