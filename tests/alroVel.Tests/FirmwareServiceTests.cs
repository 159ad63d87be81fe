/*
 * Exercises the firmware update flow end to end against a local cloud server: a forced
 * registration, then a second service that must come up ready, the latest version query, the image
 * download and the logged result. The service URL is a static setting, so the test points it at
 * the server and resets it in finally, keeping it out of other tests in the same collection.
 */
using System.Linq;
using alroVel.Device.BLE.BrinedexUpdateFW.FWService;
using Newtonsoft.Json.Linq;
using Xunit;

namespace alroVel.Tests
{
    [Collection("cloud")]
    public class FirmwareServiceTests
    {
        [Fact]
        public void UpdateFlowRegistersGetsTheLatestImageAndLogsTheResult()
        {
            using (var cloud = new CloudTestServer())
            {
                dravivioApplicationBackendConfig.FirmwareServiceUrl = cloud.Server.ApiUrl + "firmware";
                try
                {
                    // A forced registration stores a new key in the settings, where the next service reads it.
                    Assert.True(new FirmwareService().Initialize("demo@example.com", "1.0", true));
                    // A fresh service is built on purpose: IsReady shows it picked up the key the
                    // forced registration stored.
                    var service = new FirmwareService();
                    Assert.True(service.IsReady);

                    double latest = service.GetLatestVersionNumber(1, FirmwareType.MCU);
                    Assert.Equal(1.5, latest);
                    var version = new VersionInfo(FirmwareType.MCU, latest) { CurrentVersion = 1.2 };
                    var image = service.GetFirmwareImage(1, version);
                    Assert.Equal(new long[] { 0, 0x100 }, image.Blocks.Select(b => b.Address));
                    Assert.Equal(36, image.Size);

                    // Only the part before the space is logged as the serial number, and the
                    // Success status is stored as 0.
                    service.LogUpdateResult("SN42 svc", 1, version, new byte[] { 1, 2, 3, 4, 5, 6 }, LogUpdateStatus.Success);
                    var logged = (JObject)Assert.Single(cloud.Server.State.Table("firmwareupdates"));
                    // The logged update carries the uuid of the single registered key, which ties
                    // the log entry to the registration above.
                    Assert.Equal((string)Assert.Single(cloud.Server.State.Table("firmwarekeys"))["uuid"], (string)logged["uuid"]);
                    Assert.Equal("SN42", (string)logged["serNum"]);
                    Assert.Equal(new[] { 1.2, 1.5, 0 }, new[] { (double)logged["vers"], (double)logged["vnew"], (double)logged["status"] });
                }
                finally
                {
                    dravivioApplicationBackendConfig.FirmwareServiceUrl = null;
                }
            }
        }
    }
}
