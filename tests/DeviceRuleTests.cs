using Welmelio.Nmea2000;
using Xunit;

namespace Welmelio.SimNet.Tests
{
    /// <summary>
    /// The rules that device discovery and the device lists rest on.
    /// </summary>
    public class DeviceRuleTests : SimNetTestBase
    {
        [Fact]
        public void WindReference_ApparentOnlyForReferenceTwo()
        {
            Claim(30, "30-00-00-00-00-00-00-00");
            Claim(31, "31-00-00-00-00-00-00-00");

            // The two wind messages differ only in their sixth byte, and that byte alone puts
            // device 30 in the apparent list and device 31 in the calculated one.
            SimBus.Receive(30, 130306, new byte[] { 0, 0x64, 0, 0x10, 0x27, 0xFA, 0xFF, 0xFF });
            SimBus.Receive(31, 130306, new byte[] { 0, 0x64, 0, 0x10, 0x27, 0xF8, 0xFF, 0xFF });

            string[,] apparent = _selection.GetDevicesWindApparent();
            string[,] calculated = _selection.GetDevicesWindCalculated();
            Assert.Equal(1, apparent.GetLength(0));
            Assert.Equal("30", apparent[0, 1]);
            Assert.Equal(1, calculated.GetLength(0));
            Assert.Equal("31", calculated[0, 1]);
        }

        [Fact]
        public void OneDevicePerName_MovedDeviceKeepsItsIdAndDisplacedDeviceIsDropped()
        {
            AddCompass();
            // The compass's name now claims address 41, so its single entry keeps its name and
            // data kind and takes the new address.
            Claim(41, CompassId);

            INmea2000Device compass = Assert.Single(_selection.DeviceManager.GetDevicesVerified());
            Assert.Equal(CompassId, compass.Nmea2000Name);
            Assert.Equal(41, compass.Nmea2000Address);
            Assert.Equal(DataSources.Compass, compass.DataSource);
            _selection.SetSelectedDataSource(CompassId, DataSources.Compass);
            Assert.Equal(CompassId, _selection.GetSelectedDataSource(DataSources.Compass));

            // A different name claiming 41 pushes the compass out, leaving only the new name in
            // the verified list.
            Claim(41, "40-00-00-00-00-00-00-00");
            Assert.Equal("40-00-00-00-00-00-00-00", Assert.Single(_selection.DeviceManager.GetDevicesVerified()).Nmea2000Name);
        }

        [Fact]
        public void DataKinds_OnlyClaimedDevicesCountAndEachKindIsReportedOnce()
        {
            int compassChanges = 0;
            _selection.DataSourcesChangedCompass += (sender, e) => compassChanges++;

            // Address 50 never claimed, so its heading must not list a device.
            SimBus.Receive(50, HeadingPgn, new byte[8]);
            AddCompass();
            // A second heading from the listed compass must not raise DataSourcesChangedCompass
            // again.
            SimBus.Receive(CompassAddress, HeadingPgn, new byte[8]);

            Assert.Equal(1, _selection.GetDevicesCompass().GetLength(0));
            Assert.Equal(1, compassChanges);
        }
    }
}
