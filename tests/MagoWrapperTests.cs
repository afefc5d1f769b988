using Xunit;

namespace Tests
{
    public class MagoWrapperTests
    {
        /// <summary>Runs the portal's MagoWrapper tests under Mono against the Mago stand-in, from a copy of their build whose config points at it.</summary>
        [Fact]
        public void TheMagoWrapperTestsPassUnderMono()
        {
            using var mago = new ApiHost("stubs/Mago", "Mago.dll", null, null);
            string folder = Path.Combine(mago.Folder, "monotests");
            ApiHost.CopyFolder(MonoTestsRun.Build, folder);
            string config = Path.Combine(folder, "MonoTests.dll.config");
            File.WriteAllText(config, File.ReadAllText(config).Replace("http://127.0.0.1:5103", mago.BaseUrl));
            MonoTestsRun.Passes("MagoWrapperTests", folder);
        }
    }
}
