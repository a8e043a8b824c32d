using System;
using System.IO;
using Xunit;

namespace WxDriver.Tests
{
    public class DriverHelperTests
    {
        [Fact]
        public void GetResourceUnpacksAndExtractsTheDriver()
        {
            // Under Mono the application data folder lies in XDG_CONFIG_HOME.
            var config = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            var folder = Path.Combine(config, "WxDriver");

            new DriverHelper().GetResource();

            Assert.Equal(Properties.Resources.Driver, File.ReadAllBytes(Path.Combine(folder, "Driver.zip")));
            Assert.Equal(Properties.Resources._7z, File.ReadAllBytes(Path.Combine(folder, "7z.dll")));
            Assert.Equal(Properties.Resources._7z1, File.ReadAllBytes(Path.Combine(folder, "7z.exe")));
            Assert.Single(Directory.GetFiles(Path.Combine(folder, "Driver"), "*.inf"));

            // A second run finds the files and the Driver folder and leaves them as they are.
            new DriverHelper().GetResource();
        }
    }
}
