using System.Collections.Generic;
using Welmelio.Nmea2000;

namespace Welmelio.SimNet
{
    public partial class NavsuiteSourceSelection
    {
        /// <summary>
        /// One row for each verified device that supplies that kind of data: column 0 its NMEA 2000
        /// name, the id SetSelectedDataSource takes, column 1 its network address in decimal.
        /// </summary>
        private string[,] BuildNavsuiteDeviceList(DataSources dataSource)
        {
            List<INmea2000Device> devices = new List<INmea2000Device>();
            foreach (INmea2000Device device in _deviceManager.GetDevicesVerified())
            {
                if ((device.DataSource & dataSource) != 0)
                {
                    devices.Add(device);
                }
            }
            string[,] deviceList = new string[devices.Count, 2];
            for (int i = 0; i < devices.Count; i++)
            {
                deviceList[i, 0] = devices[i].Nmea2000Name;
                deviceList[i, 1] = devices[i].Nmea2000Address.ToString();
            }
            return deviceList;
        }
    }
}
