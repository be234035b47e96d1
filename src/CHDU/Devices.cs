/*
 * Lists Windows USB hubs and serial ports through WMI queries and returns each one as a
 * PortDeviceInfo holding its device id, PnP id and description. Both methods take the same steps:
 * run the query, copy three properties from every returned object into a list, dispose the result
 * collection, and return the list.
 */
using System.Collections.Generic;
using System.Management;

namespace PrireTia.CHDU
{
    public static class Devices
    {
        public static List<PortDeviceInfo> GetUSBDevices()
        {
            List<PortDeviceInfo> devices = new List<PortDeviceInfo>();

            ManagementObjectCollection ManObjReturn;
            // Get executes the query. The using block disposes only the searcher, while the
            // returned collection is enumerated and disposed below.
            using (var searcher = new ManagementObjectSearcher(@"Select * From Win32_USBHub"))
                ManObjReturn = searcher.Get();

            foreach (ManagementObject ManObj in ManObjReturn)
            {
                // Each (string) cast yields null when WMI reports the property as null, so
                // PortDeviceInfo fields may be null.
                devices.Add(new PortDeviceInfo((string)ManObj.GetPropertyValue("DeviceID"),
                                               (string)ManObj.GetPropertyValue("PNPDeviceID"),
                                               (string)ManObj.GetPropertyValue("Description")));
            }

            // The list holds only copied strings, so it stays usable after the WMI objects are
            // released here.
            if (ManObjReturn != null)
                ManObjReturn.Dispose();

            return devices;
        }

        public static List<PortDeviceInfo> GetSerialDevices()
        {
            List<PortDeviceInfo> devices = new List<PortDeviceInfo>();

            ManagementObjectCollection ManObjReturn;
            // Same steps as GetUSBDevices but over the serial-port class; when none are reported,
            // the result is an empty list, not null.
            using (var searcher = new ManagementObjectSearcher(@"Select * From WIN32_SerialPort"))
                ManObjReturn = searcher.Get();

            foreach (ManagementObject ManObj in ManObjReturn)
            {
                devices.Add(new PortDeviceInfo((string)ManObj.GetPropertyValue("DeviceID"),
                                               (string)ManObj.GetPropertyValue("PNPDeviceID"),
                                               (string)ManObj.GetPropertyValue("Description")));
            }

            if (ManObjReturn != null)
                ManObjReturn.Dispose();

            return devices;
        }
    }

    /// <summary>
    /// Информация об устройстве
    /// </summary>
    public class PortDeviceInfo
    {
        /// <summary>
        /// Values are fixed here; the private setters keep them read-only to other classes.
        /// </summary>
        public PortDeviceInfo(string deviceID, string pnpDeviceID, string description)
        {
            DeviceID = deviceID;
            PnpDeviceID = pnpDeviceID;
            Description = description;
        }

        /// <summary>
        /// Id устройства
        /// </summary>
        public string DeviceID { get; private set; }

        /// <summary>
        /// Pnp Id устройства
        /// </summary>
        public string PnpDeviceID { get; private set; }

        /// <summary>
        /// Описание устройства
        /// </summary>
        public string Description { get; private set; }
    }
}
