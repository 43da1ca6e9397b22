/*
 * Loads classes from the add-in assembly by name through reflection. One test checks that every
 * static resource property returns a value. The other checks that each Outlook coclass interface
 * extends its '_'-named interface and carries the same GUID.
 */
using System;
using System.Reflection;
using Xunit;

namespace CloudConnect.Tests
{
    public class ResourceTests
    {
        [Theory]
        [InlineData("CloudConnect.Common.Properties.Resources")]
        [InlineData("CloudConnect.Properties.Resources")]
        [InlineData("CloudConnect.LocalImages.images")]
        [InlineData("CloudConnect.Common.Res.Settings")]
        [InlineData("CloudConnect.Common.Res.Strings.Strings")]
        public void EveryResourcePropertyLoadsAValue(string className)
        {
            // Passing true makes a missing class throw, so the case fails instead of passing with
            // no properties.
            Type type = typeof(CloudConnect.Utility.AAA).Assembly.GetType(className, true);
            foreach (PropertyInfo p in type.GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                // These two are accessors rather than resources, and Culture is null unless it is
                // set.
                if (p.Name == "ResourceManager" || p.Name == "Culture") continue;
                Assert.True(p.GetValue(null) != null, className + "." + p.Name);
            }
        }

        [Theory]
        [InlineData("Explorer")]
        [InlineData("NameSpace")]
        [InlineData("Folders")]
        public void OutlookCoclassInterfaceExtendsAndSharesItsDefaultInterface(string name)
        {
            Assembly program = typeof(CloudConnect.Utility.AAA).Assembly;
            Type coclass = program.GetType("Outlook." + name, true);
            Type main = program.GetType("Outlook._" + name, true);
            Assert.Contains(main, coclass.GetInterfaces());
            Assert.Equal(main.GUID, coclass.GUID);
        }
    }
}
