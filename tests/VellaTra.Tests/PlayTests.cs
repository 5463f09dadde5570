using System;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using VellaTra.Helpers;
using VellaTra.Models;
using Xunit;

namespace VellaTra.Tests
{
    public class PlayTests : Sandbox
    {
        private static string Token(DateTime expires)
        {
            return new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(issuer: "zalsalin", expires: expires));
        }

        [Fact]
        public void GetClassicUOArgs_NamesServerInstallAndRazor_UnlessRazorIsDisabled()
        {
            string install = NewFolder();
            VellaTraHelper.UpdateInstallDir(install);
            var server = new LoginServer { Name = "ZalsaLin", Host = "login.zalsalin.test", Port = 2593 };

            string args = ClassicUOHelper.GetClassicUOArgs(server, "0");
            Assert.Contains("-ip \"login.zalsalin.test\" ", args);
            Assert.Contains("-port \"2593\" ", args);
            Assert.Contains("-uopath \"" + install + "\" ", args);
            Assert.Contains("-plugins \"" + Path.Combine(install, "Razor", "Razor.exe") + "\" ", args);

            VellaTraHelper.DisableRazor = true;
            try
            {
                Assert.DoesNotContain("-plugins", ClassicUOHelper.GetClassicUOArgs(server, "0"));
            }
            finally
            {
                VellaTraHelper.DisableRazor = false;
            }

            Assert.Equal(Path.Combine(install, "ClassicUO-Beta", "ClassicUO.exe"), ClassicUOHelper.GetExecutableFile(true));
            Assert.Equal(Path.Combine(install, "ClassicUO", "ClassicUO.exe"), ClassicUOHelper.GetExecutableFile());
        }

        [Fact]
        public void IsTokenExpired_FollowsTheTokensExpiry()
        {
            Assert.True(TokenManager.IsTokenExpired(Token(DateTime.UtcNow.AddMinutes(-1))));
            Assert.False(TokenManager.IsTokenExpired(Token(DateTime.UtcNow.AddHours(1))));
        }

        [Fact]
        public void SendTokenToClient_WritesTheTokenToTheClientsPipe_AndGoesOnWithoutOne()
        {
            string token = Token(DateTime.UtcNow.AddHours(1));
            using (var server = new NamedPipeServerStream("ClassicUO", PipeDirection.In))
            {
                var received = Task.Run(() =>
                {
                    server.WaitForConnection();
                    return new StreamReader(server).ReadLine();
                });

                TokenManager.SendTokenToClient(token);

                Assert.True(received.Wait(TimeSpan.FromSeconds(10)));
                Assert.Equal(token, received.Result);
            }

            // No client is listening: the attempt is logged and the launch goes on.
            TokenManager.SendTokenToClient(token);
        }
    }
}
