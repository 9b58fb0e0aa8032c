using System;
using System.Text;
using Microsoft.Win32;
using pellevel;
using Xunit;

// The client's state is static (Misc, Credentials), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace pellevel.Tests
{
    public class ClientTests
    {
        [Fact]
        public void FileListKeepsOrderAndRemovingAPathTakesEveryCopy()
        {
            Misc.currentFiles = null;
            Misc.AddFile("/tmp/a.png");
            Misc.AddFile("/tmp/b.png");
            Misc.AddFile("/tmp/a.png");
            Assert.Equal(new[] { "/tmp/a.png", "/tmp/b.png", "/tmp/a.png" }, Misc.currentFiles);

            // FileT's remove button calls this with its own path.
            Misc.RemoveFromFiles("/tmp/a.png");
            Assert.Equal(new[] { "/tmp/b.png" }, Misc.currentFiles);
        }

        [Fact]
        public void StoredSignInRoundTripsThroughTheRegistry()
        {
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\PELLEVEL", false);
            try
            {
                Assert.False(Credentials.CheckRegistry());
                Credentials.username = "seller1";
                Credentials.password = "رمز#1234";
                Credentials.email = null;
                Credentials.WriteToRegistry();
                Credentials.username = Credentials.password = Credentials.email = null;

                // The stored password can't be read back by decoding it alone.
                string stored = (string)Registry.CurrentUser.OpenSubKey(@"SOFTWARE\PELLEVEL").GetValue("PASSWORD");
                Assert.DoesNotContain("رمز", Encoding.UTF8.GetString(Convert.FromBase64String(stored)));

                Assert.True(Credentials.CheckRegistry());
                Credentials.ReadFromRegistry();
                Assert.Equal("seller1", Credentials.username);
                Assert.Equal("رمز#1234", Credentials.password);
                Assert.Equal("", Credentials.email);

                // A password saved by an earlier version, as Base64 alone, still signs in.
                Registry.CurrentUser.OpenSubKey(@"SOFTWARE\PELLEVEL", true).SetValue("PASSWORD", "U2VjcmV0IzEyMw==");
                Credentials.ReadFromRegistry();
                Assert.Equal("Secret#123", Credentials.password);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\PELLEVEL", false);
            }
        }
    }
}
