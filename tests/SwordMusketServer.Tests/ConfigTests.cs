/*
 * Checks that loading the config with no config.xml present writes the defaults, that a later load
 * reads an edited file saved as UTF-16, and that deleting the file brings the defaults back.
 */
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace SwordMusketServer.Tests
{
    public class ConfigTests
    {
        [Fact]
        public async Task FirstLoadWritesTheDefaultsAndTheNextLoadReadsTheFile()
        {
            _ = Server.Host;
            string path = Path.Combine(SMUtil.GetPluginDirNoData(), "config.xml");
            File.Delete(path);

            await Config.Load();

            Assert.True(File.Exists(path));
            Assert.Contains("<RLBTickets>300</RLBTickets>", File.ReadAllText(path));
            File.WriteAllText(path, File.ReadAllText(path).Replace("<Bleeding>false</Bleeding>", "<Bleeding>true</Bleeding>"), Encoding.Unicode);
            await Config.Load();
            Assert.True(Config.Get().Bleeding);
            File.Delete(path);
            await Config.Load();
            Assert.False(Config.Get().Bleeding);
        }
    }
}
