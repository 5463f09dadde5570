using Microsoft.Win32;
using VellaTra.Helpers;
using Xunit;

namespace VellaTra.Tests
{
    public class ProtocolTests : Sandbox
    {
        [Fact]
        public void RegisterCustomProtocol_WritesTheUonewdawnScheme()
        {
            const string keyName = "Software\\Classes\\uonewdawn";
            try
            {
                ProtocolHandlerRegistration.RegisterCustomProtocol();

                using (var key = Registry.CurrentUser.OpenSubKey(keyName))
                using (var command = Registry.CurrentUser.OpenSubKey(keyName + "\\shell\\open\\command"))
                {
                    Assert.Equal("", key.GetValue("URL Protocol"));
                    Assert.Equal("URL:UONewDawn Protocol", key.GetValue(""));
                    var line = (string)command.GetValue("");
                    Assert.StartsWith("\"", line);
                    Assert.EndsWith("VellaTra.exe\" \"%1\"", line);
                }
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(keyName, false);
            }
        }
    }
}
