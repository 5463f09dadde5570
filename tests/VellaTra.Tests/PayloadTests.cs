using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using VellaTra.Helpers;
using VellaTra.Models;
using Xunit;

namespace VellaTra.Tests
{
    public class PayloadTests : Sandbox
    {
        private const string FileText = "ZalsaLin client file";
        private const string FileHash = "6af9b24b91ec6e2b6704b241838d45cf";

        private const string Payload = @"{
  ""News"": [ { ""ImageUrl"": ""http://127.0.0.1/news.png"", ""Url"": ""http://127.0.0.1/news"" } ],
  ""Config"": {
    ""LoginServers"": [ { ""Name"": ""ZalsaLin"", ""Host"": ""login.zalsalin.test"", ""Port"": 2593 } ],
    ""LauncherVersion"": ""1.0.0.0"", ""ClientVersion"": ""2.0.0.0"", ""DiscordInviteLink"": ""http://127.0.0.1/discord"",
    ""LoginUrl"": ""http://127.0.0.1/login"", ""ClientSource"": 2,
    ""Operations"": [ { ""File"": ""old.txt"", ""Type"": ""rename"", ""Value"": ""new.txt"" } ]
  },
  ""Files"": [ { ""Name"": ""ClassicUO\\client.bin"", ""Hash"": """ + FileHash + @""", ""Size"": 20 } ]
}";

        [Fact]
        public void UpdateModel_ReadsTheServedPayload_AndKeepsItWhenTheServerAnswers404()
        {
            string address = Serve(new Dictionary<string, byte[]> { ["/client/payload.json"] = Encoding.UTF8.GetBytes(Payload) });

            EvrolinModel.UpdateModel(address + "client/payload.json");

            var payload = EvrolinModel.EvrolinPayload;
            Assert.Equal("http://127.0.0.1/news", payload.News[0].Url);
            Assert.Equal("login.zalsalin.test", payload.Config.LoginServers[0].Host);
            Assert.Equal(2593, payload.Config.LoginServers[0].Port);
            Assert.Equal((int)ClientSource.HTTP, payload.Config.ClientSource);
            Assert.Equal("rename", payload.Config.Operations[0].Type);
            Assert.Equal("new.txt", payload.Config.Operations[0].Value);
            Assert.Equal("ClassicUO\\client.bin", payload.Files[0].ToString());
            Assert.Equal(FileHash, payload.Files[0].Hash);
            Assert.Equal(20, payload.Files[0].Size);

            Assert.ThrowsAny<Exception>(() => EvrolinModel.UpdateModel(address + "client/payload-beta.json"));
            Assert.Same(payload, EvrolinModel.EvrolinPayload);
        }

        [Fact]
        public void StartDownload_WritesTheServedFile_WhoseMd5MatchesThePayload()
        {
            byte[] body = Encoding.ASCII.GetBytes(FileText);
            string address = Serve(new Dictionary<string, byte[]> { ["/client/ClassicUO/client.bin"] = body });
            string destination = Path.Combine(NewFolder(), "client.bin");

            long completed = -1;
            using (var client = new HttpClientHelper(address + "client/ClassicUO/client.bin", destination))
            {
                client.ProgressCompleted += (size, downloaded) => completed = downloaded;
                client.StartDownload().Wait();
            }

            Assert.Equal(body.Length, completed);
            Assert.Equal(body, File.ReadAllBytes(destination));
            Assert.Equal(FileHash, FileManagementHelper.GetMd5CheckSum(destination));
            Assert.Equal("", FileManagementHelper.GetMd5CheckSum(destination + ".missing"));

            using (var client = new HttpClientHelper(address + "client/missing.bin", destination + ".missing"))
                Assert.ThrowsAny<Exception>(() => client.StartDownload().Wait());
            Assert.False(File.Exists(destination + ".missing"));
        }
    }
}
