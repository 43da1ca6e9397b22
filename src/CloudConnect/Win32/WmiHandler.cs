/*
 * Reads hardware and operating-system properties through WMI, with each public method issuing one
 * query and returning the result as a string. Most methods go through getWmiValue, which yields
 * the first non-empty value among the matching instances. get_PhysicalMemoryCapacity instead uses
 * getWmiValueSum, which adds a numeric property across all instances.
 */
using System;
using System.Management;

namespace CloudConnect.Win32
{
    public class WmiHandler
    {
        /// <summary>
        /// Builds a WQL query such as SELECT ProcessorId FROM Win32_Processor from item and cate,
        /// then scans the instances in the order WMI returns them.
        /// </summary>
        private static string getWmiValue(string item, string cate)
        {
            string str = "";
            ManagementObjectSearcher moSearcher = new ManagementObjectSearcher("SELECT " + item + " FROM " + cate);
            foreach (ManagementObject managementObject in moSearcher.Get())
            {
                // Convert.ToString turns a null property into "", so instances without the value
                // are skipped; if every instance is empty or none match, "" is returned.
                // Exceptions from the query are not caught here and reach the caller.
                str = Convert.ToString(managementObject[item]);
                if (str.Length > 0)
                {
                    break;
                }
            }
            moSearcher = null;
            return str;
        }
        private static string getWmiValueSum(string item, string cate)
        {
            try
            {
                // Selects every property from the explicit root\CIMV2 namespace and adds item from
                // each instance into a long.
                ManagementObjectSearcher moSearcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM " + cate);
                long value = 0;
                foreach (ManagementObject managementObject in moSearcher.Get())
                {
                    // For two memory modules of 8589934592 bytes each, value becomes 17179869184;
                    // with no instances the result is "0".
                    value += Int64.Parse(managementObject[item].ToString());
                }
                return value.ToString();
            }
            catch { return "unknow";  }
        }
      
        public static string  get_CDROMDriveCaption()
        {
           return   getWmiValue("Caption", "Win32_CDROMDrive");
        }
   

        public static string  get_CDROMDriveName ()
        {
            return getWmiValue("Name", "Win32_CDROMDrive"); 
        }

       
        public static string  getPNPDeviceID ()
        {
            return getWmiValue("PNPDeviceID", "Win32_DiskDrive");  
        }
       
        public static string  getProcessorId ()
        {
            return getWmiValue("ProcessorId", "Win32_Processor"); 
        }
       
        public static string  get_BiosSMBIOSBIOSVersion ()
        {
            return getWmiValue("SMBIOSBIOSVersion", "Win32_BIOS"); 
        }
     
        public static string  get_BiosSerialNumber ()
        {
            return getWmiValue("SerialNumber", "Win32_BIOS"); 
        }
        
        public static string  get_ComputerSystemModel ()
        {
            return getWmiValue("Model", "Win32_ComputerSystem"); 
        }
        
        public static string  get_ComputerSystemManufacturer ()
        {
            return getWmiValue("Manufacturer", "Win32_ComputerSystem"); 
        }
      
        /// <summary>
        /// Returns a single value from Win32_ComputerSystem, unlike get_PhysicalMemoryCapacity,
        /// which sums the installed modules.
        /// </summary>
        public static string  get_ComputerSystemTotalPhysicalMemory ()
        {
            return getWmiValue("TotalPhysicalMemory", "Win32_ComputerSystem"); 
        }
       
        public static string  get_ComputerSystemProductIdentifyingNumber ()
        {
            return getWmiValue("IdentifyingNumber", "Win32_ComputerSystemProduct"); 
        }
      
        public static string  get_ComputerSystemProductName ()
        {
            return getWmiValue("Name", "Win32_ComputerSystemProduct"); 
        }
      
        public static string  get_ComputerSystemProductUUID ()
        {
            return getWmiValue("UUID", "Win32_ComputerSystemProduct"); 
        }
       public static string get_DiskDriveCaption()
        {
            return getWmiValue("Caption", "Win32_DiskDrive"); 
        }
       public static string get_DiskDriveModel()
        {
            return getWmiValue("Model", "Win32_DiskDrive"); 
        }
      
       public static string get_DiskDriveSize()
        {
            return getWmiValue("Size", "Win32_DiskDrive"); 
        }
       public static string get_OperatingSystemCaption()
        {
            return getWmiValue("Caption", "Win32_OperatingSystem"); 
        }
      
        public static string  get_PhysicalMemoryCapacity ()
        {
            return getWmiValueSum("Capacity", "Win32_PhysicalMemory");
        }
       
        /// <summary>
        /// With several modules this returns only the first non-empty locator.
        /// </summary>
        public static string  get_PhysicalMemoryDeviceLocator ()
        {
            return getWmiValue("DeviceLocator", "Win32_PhysicalMemory"); 
        }
      
        public static string  get_ProcessorName ()
        {
            return getWmiValue("Name", "Win32_Processor");
        }
    }
}
