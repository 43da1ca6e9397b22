/*
 * Checks the sign-in details saved in the current user's registry, how package usage is shown, and
 * the machine details read through WmiHandler. The tests share registry keys and static state,
 * which is why parallel runs are turned off for the assembly.
 */
using System.Globalization;
using System.Threading;
using System.Xml;
using CloudConnect.Entity;
using CloudConnect.Win32;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CloudConnect.Tests
{
    public class AccountTests
    {
        [Fact]
        public void SavedSignInDetailsComeBackAndAreNotStoredPlain()
        {
            // The same "pc" value is passed again to GetUid and GetPwd, and the "ä" and the space
            // check a round trip of non-ASCII text.
            RegistryHandler.PutUidPwd("alice@example", "pässword 1", "pc", "gateway.example");

            Assert.Equal("alice@example", RegistryHandler.GetUid("pc"));
            Assert.Equal("pässword 1", RegistryHandler.GetPwd("pc"));
            Assert.Equal("gateway.example", RegistryHandler.GetDomain());
            // The raw USERID and USERPASSWORD values must differ from the typed text.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryHandler.APPKEY))
            {
                Assert.NotEqual("alice@example", key.GetValue("USERID"));
                Assert.NotEqual("pässword 1", key.GetValue("USERPASSWORD"));
            }
        }

        [Fact]
        public void UnreadableSavedPasswordGivesEmptyText()
        {
            // The '!' and the space fall outside the Base64 alphabet, so this value cannot be
            // decoded.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryHandler.APPKEY))
                key.SetValue("USERPASSWORD", "not base64!");
            Assert.Equal("", RegistryHandler.GetPwd("pc"));
        }

        [Fact]
        public void AccountUsageIsShownInTheLargestFittingUnit()
        {
            // Invariant culture fixes ',' as the thousands separator that "1,024 KB" expects.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            XmlDocument token = new XmlDocument();
            token.LoadXml("<aaa><package><display>Basic</display><maxbackuppc>1</maxbackuppc><expire>2027-01-01</expire><sharegroup>0</sharegroup></package></aaa>");
            PackageInfo info = new PackageInfo(token);

            // Usage is given in MB: 1 MB used is expected as 1,024 KB, and 2048 MB as 2 GB (2048 /
            // 1024).
            info.updateInfo(Usage(1, 2048, "2030-06-30"));
            Assert.Equal("1,024 KB", info.spaceUsed);
            Assert.Equal("2 GB", info.totalSpace);
            Assert.Equal("2030-06-30", info.expire);

            // 500 MB stays in MB, while 3145728 MB is 3 × 1024 × 1024 MB and is expected as 3 TB.
            info.updateInfo(Usage(500, 3145728, "2031-01-01"));
            Assert.Equal("500 MB", info.spaceUsed);
            Assert.Equal("3 TB", info.totalSpace);
        }

        private static XmlDocument Usage(long usedMB, long capacityMB, string expire)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<getinfo><usedcapacity>" + usedMB + "</usedcapacity><package><capacity>" + capacityMB + "</capacity><expire>" + expire + "</expire></package></getinfo>");
            return doc;
        }
    }

    public class MachineTests
    {
        [Fact]
        public void MachineDetailsComeFromTheFirstInstanceOrTheSumOfAll()
        {
            Assert.Equal("Stand-in Maker", WmiHandler.get_ComputerSystemManufacturer());
            // 8589934592 bytes is 8 × 1024³, the sum over all memory instances that the test name
            // refers to.
            Assert.Equal("8589934592", WmiHandler.get_PhysicalMemoryCapacity());
            Assert.Equal("", WmiHandler.get_CDROMDriveName());
            // The BIOS is listed without a serial number, so WMI gives it no value.
            Assert.Equal("", WmiHandler.get_BiosSerialNumber());
        }
    }
}
