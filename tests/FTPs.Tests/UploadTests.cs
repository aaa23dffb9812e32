using System.IO;
using Xunit;

namespace FTPs.Tests
{
    public class UploadTests
    {
        [Fact]
        public void MainWindowUploadsTheFileAndReportsSuccess()
        {
            string source = Loopback.NewFile(300 * 1024);
            string status = Path.GetTempFileName();
            Loopback.WriteCommandFile(Loopback.Host, source, source + ".cancel", status);

            Form1 form = Loopback.RunForm();

            Assert.True(form.IsDisposed);
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(Loopback.Remote(source)));
            Assert.Equal("1\n", File.ReadAllText(status));
        }
    }
}
