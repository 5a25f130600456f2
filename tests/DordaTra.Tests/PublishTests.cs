/*
 * Tests publishing against a real local API process started for each test, and against a loopback
 * address where none runs. Api launches MainAppApi.dll on port 0 and reads its URL from the first
 * line it prints. The publish tests then drive the player and check the saved publishUrl, the
 * cancel path and the messages shown. Get calls NetworkUtility directly, pumping Engine.Frame
 * until its callback fires.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DordaTra.LCC.Network;
using UnityEngine;
using Xunit;

namespace DordaTra.Tests
{
    public class PublishTests
    {
        /// <summary>The local main application's API replacement on a free loopback port.</summary>
        private sealed class Api : IDisposable
        {
            private readonly Process _process;
            public readonly string Url;

            public Api()
            {
                var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
                psi.ArgumentList.Add(Path.Combine(PlayerRun.Bin, "MainAppApi.dll"));
                psi.ArgumentList.Add("0");
                _process = Process.Start(psi);
                Url = _process.StandardOutput.ReadLine().Split(' ').Last();
            }

            public void Dispose() => _process.Kill(true);
        }

        /// <summary>
        /// Shared script prefix: open the publish prompt and confirm it.
        /// </summary>
        private static readonly string[] Publish = { "frames 40", "click ToolBarView/m_PublishBtn", "frames 5", "click MessageBoxView/m_OKbtn" };

        [Fact]
        public void PublishShowsAndSavesTheUrlThenShowsItAgain()
        {
            using var api = new Api();
            var meta = PlayerRun.MakeLcc(PlayerRun.NewRoot("publish"));
            var output = PlayerRun.Run($"type=edit|lccUrl={meta}|apiUrl={api.Url}|language=English",
                Publish.Concat(new[] { "frames 260", "dump", "click PublishView/m_BlankBtn", "frames 5", "click ToolBarView/m_PublishBtn", "frames 5", "dump" }).ToArray());
            var attrs = File.ReadAllText(Path.Combine(Path.GetDirectoryName(meta), "attrs.lcp"));
            // Takes the text between "publishUrl":" and the next quote in the raw attrs.lcp.
            var url = attrs.Split("\"publishUrl\":\"")[1].Split('"')[0];
            Assert.StartsWith(api.Url + "/view/", url);
            // Only the log before the blank-button click is searched, so the URL must have been
            // shown by the first publish itself.
            Assert.Contains("PublishView/m_URLTmp: " + url, output.Split("> click PublishView/m_BlankBtn")[0]);
            Assert.Contains(PlayerRun.LastDump(output), l => l.EndsWith("PublishView/m_URLTmp: " + url));
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(meta), "thumb.jpg")));
        }

        [Fact]
        public void CancelStopsThePollingAndReports()
        {
            using var api = new Api();
            var meta = PlayerRun.MakeLcc(PlayerRun.NewRoot("publish-cancel"));
            var output = PlayerRun.Run($"type=edit|lccUrl={meta}|apiUrl={api.Url}|language=English",
                Publish.Concat(new[] { "frames 60", "click LoadingView/m_CancelBtn", "frames 3", "click MessageBoxView/m_OKbtn", "frames 20", "dump", "frames 120" }).ToArray());
            Assert.Contains("MessageBoxView/m_MessageTMP: Publishing cancelled.", output);
            // Only the log after the last "publish/stop" is checked. No progress poll may follow
            // the stop request.
            var afterStop = output.Split("publish/stop").Last();
            Assert.DoesNotContain("publish/progress", afterStop);
            // A cancelled publish leaves no http publishUrl in attrs.lcp.
            Assert.DoesNotContain("publishUrl\":\"http", File.ReadAllText(Path.Combine(Path.GetDirectoryName(meta), "attrs.lcp")));
        }

        [Fact]
        public void ServerDownShowsTheNeedMainApplicationMessageAndFreesTheToolBar()
        {
            var meta = PlayerRun.MakeLcc(PlayerRun.NewRoot("publish-down"));
            // No Api is started, so requests to this address fail. After the prompt, the publish
            // button must open the normal confirmation again.
            var output = PlayerRun.Run($"type=edit|lccUrl={meta}|apiUrl=http://127.0.0.1:9|language=English",
                Publish.Concat(new[] { "frames 30", "dump", "frames 160", "click ToolBarView/m_PublishBtn", "frames 5", "dump" }).ToArray());
            Assert.Contains("m_PromptTMP: Publishing needs the main application to be running.", output);
            Assert.Contains(PlayerRun.LastDump(output), l => l.EndsWith("m_MessageTMP: Publish this scene?"));
        }

        [Fact]
        public void OverseasPublishNamesTheServerFirst()
        {
            using var api = new Api();
            var meta = PlayerRun.MakeLcc(PlayerRun.NewRoot("publish-oversea"));
            var output = PlayerRun.Run($"type=edit|lccUrl={meta}|apiUrl={api.Url}|country=oversea|language=English",
                new[] { "frames 40", "click ToolBarView/m_PublishBtn", "frames 20", "dump", "click MessageBoxView/m_OKbtn", "frames 5", "dump" });
            // Uri.Authority includes the port, so the message names the API's host:port.
            var host = new Uri(api.Url).Authority;
            Assert.Contains($"m_MessageTMP: The scene will be published to the local {host} server.", output);
            Assert.Contains(PlayerRun.LastDump(output), l => l.EndsWith("m_MessageTMP: Publish this scene?"));
        }

        /// <summary>
        /// Sends a GET and pumps Engine.Frame every 5 ms until the callback stores a result or 20
        /// seconds pass. On timeout it returns null.
        /// </summary>
        private static ApiResult<T> Get<T>(string url)
        {
            ApiResult<T> result = null;
            NetworkUtility.CreateGetHTTPRequest<T>(r => result = r, url).Send();
            var clock = Stopwatch.StartNew();
            while (result == null && clock.Elapsed.TotalSeconds < 20)
            {
                Engine.Frame();
                System.Threading.Thread.Sleep(5);
            }
            return result;
        }

        [Fact]
        public void NetworkUtilityGivesBodiesStatusCodesAndFiveHundredWhenDown()
        {
            using var api = new Api();
            var guid = Get<GUIDData>(api.Url + "/api/v1/editor/gen/guid");
            Assert.Equal(200, guid.code);
            Assert.True(System.Guid.TryParse(guid.data.guid, out _));
            Assert.Equal(404, Get<GUIDData>(api.Url + "/api/v1/editor/nothing").code);
            // With no server listening, the result still comes back, with code 500.
            Assert.Equal(500, Get<GUIDData>("http://127.0.0.1:9/api/v1/editor/gen/guid").code);
        }
    }
}
