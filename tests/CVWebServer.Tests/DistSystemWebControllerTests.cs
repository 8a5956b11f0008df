/*
 * Integration tests for the DistributedSystem web API that drive the app through
 * WebApplicationFactory<Program> over real HTTP. Send is the single path for every request: it
 * expects HTTP 200 even when an operation fails, so failures are checked through errorCode and
 * errorMessage in the JSON body. SqlApp, WebsiteApp and SaveBody build save bodies as strings.
 * CreateGroup saves a group holding one app of type 81 and one of type 301, then reads it back
 * from the list so that it carries the ids the server assigned. Later edits work on that listed
 * JSON and send it back through SaveGroupInfo.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

namespace CVWebServer.Tests
{
    // Each test sends its requests through the real start; the CommServe stand-in's state is shared, so each test makes its own groups.
    public class DistSystemWebControllerTests : IClassFixture<WebApplicationFactory<Program>>
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own client, but
        /// every client reaches the one host owned by the shared factory.
        /// </summary>
        readonly HttpClient client;

        public DistSystemWebControllerTests(WebApplicationFactory<Program> factory)
        {
            client = factory.CreateClient();
        }

        /// <summary>
        /// The path is relative to /DistributedSystem/. Content is attached only when sBody is not
        /// null, so an empty string still sends an empty JSON body. The status assertion means a
        /// non-200 answer fails the test before any body is read.
        /// </summary>
        async Task<JsonNode> Send(HttpMethod method, string sPath, string sBody = null)
        {
            HttpRequestMessage request = new HttpRequestMessage(method, "/DistributedSystem/" + sPath);
            if (sBody != null)
            {
                request.Content = new StringContent(sBody, Encoding.UTF8, "application/json");
            }

            HttpResponseMessage response = await client.SendAsync(request);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JsonNode.Parse(await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// App type 81, created on the given access node with plan 7. Database Name must stay the
        /// first property, because the update test edits properties[0] and expects the database
        /// name to change.
        /// </summary>
        static string SqlApp(int nAccessNodeId, string sDatabaseName)
        {
            return "{\"appType\":{\"applicationId\":81},\"operationType\":\"eCreate\",\"accessNode\":{\"clientId\":" + nAccessNodeId + "},\"planEntity\":{\"planId\":7},"
                + "\"properties\":[{\"name\":\"Database Name\",\"value\":\"" + sDatabaseName + "\"},{\"name\":\"SQL Server Name\",\"value\":\"sql01\"},"
                + "{\"name\":\"Azure Subscription Id\",\"value\":\"sub1\"},{\"name\":\"Azure Tenant Id\",\"value\":\"tenant1\"}]}";
        }

        /// <summary>
        /// App type 301 on access node 3. Its one property, Website Name, is therefore
        /// properties[0]. An empty name is used to provoke the "Content cannot be null." error.
        /// </summary>
        static string WebsiteApp(string sWebsiteName)
        {
            return "{\"appType\":{\"applicationId\":301},\"operationType\":\"eCreate\",\"accessNode\":{\"clientId\":3},\"planEntity\":{\"planId\":7},"
                + "\"properties\":[{\"name\":\"Website Name\",\"value\":\"" + sWebsiteName + "\"}]}";
        }

        /// <summary>
        /// sClientGroup is raw JSON members placed inside the clientGroup braces. For example,
        /// SaveBody("\"clientGroupId\":5", a) gives
        /// {"distSystemClientGroupInfo":{"clientGroup":{"clientGroupId":5},"distributedSystemAppInfoList":[a]}}.
        /// A name creates a new group, and an id targets an existing one.
        /// </summary>
        static string SaveBody(string sClientGroup, params string[] appInfos)
        {
            return "{\"distSystemClientGroupInfo\":{\"clientGroup\":{" + sClientGroup + "},\"distributedSystemAppInfoList\":[" + string.Join(",", appInfos) + "]}}";
        }

        /// <summary>
        /// The save result is nested under "response", which holds errorCode and errorMessage.
        /// </summary>
        async Task<JsonNode> Save(string sBody)
        {
            return (await Send(HttpMethod.Post, "ClientGroups", sBody))["response"];
        }

        /// <summary>
        /// DeepClone is needed because System.Text.Json throws when a node that already has a
        /// parent is added to another object.
        /// </summary>
        async Task<JsonNode> SaveGroupInfo(JsonNode group)
        {
            return await Save(new JsonObject { ["distSystemClientGroupInfo"] = group.DeepClone() }.ToJsonString());
        }

        /// <summary>
        /// Returns null when no listed group has the name, which the delete checks rely on.
        /// </summary>
        async Task<JsonNode> FindGroup(string sName)
        {
            JsonArray groups = (await Send(HttpMethod.Get, "ClientGroups"))["distSystemClientGroupInfoList"].AsArray();
            return groups.FirstOrDefault(group => (string)group["clientGroup"]["clientGroupName"] == sName);
        }

        /// <summary>
        /// The assertion stops the test early if the create failed. The re-read is what supplies
        /// clientGroupId and the subclient entities.
        /// </summary>
        async Task<JsonNode> CreateGroup(string sName)
        {
            Assert.Equal(0, (int)(await Save(SaveBody("\"clientGroupName\":\"" + sName + "\"", SqlApp(2, "payroll"), WebsiteApp("shop.example.com"))))["errorCode"]);
            return await FindGroup(sName);
        }

        /// <summary>
        /// Single throws unless exactly one app of that type is listed, so this also checks there
        /// are no duplicates.
        /// </summary>
        static JsonNode App(JsonNode group, int nAppTypeId)
        {
            return group["distributedSystemAppInfoList"].AsArray().Single(app => (int)app["appType"]["applicationId"] == nAppTypeId);
        }

        static string Property(JsonNode app, string sName)
        {
            return (string)app["properties"].AsArray().Single(property => (string)property["name"] == sName)["value"];
        }

        /// <summary>
        /// Assert.Equal compares sequences in order, so the server's ordering of access nodes is
        /// part of what is tested.
        /// </summary>
        [Fact]
        public async Task AccessNodes_AnswerTheMachinesThatServeTheAppType()
        {
            JsonNode sqlNodes = await Send(HttpMethod.Get, "AccessNodes?appTypeId=81");
            JsonNode websiteNodes = await Send(HttpMethod.Get, "AccessNodes?appTypeId=301");

            Assert.Equal(new[] { "sqlproxy01", "proxy02" }, sqlNodes["memberServers"].AsArray().Select(node => (string)node["client"]["clientName"]));
            Assert.Equal(new[] { 3, 4 }, websiteNodes["memberServers"].AsArray().Select(node => (int)node["client"]["clientId"]));
        }

        [Fact]
        public async Task ClientGroups_ListEachGroupWithItsApps()
        {
            JsonNode group = await CreateGroup("Listed");

            JsonNode sqlApp = App(group, 81);
            JsonNode websiteApp = App(group, 301);
            Assert.Equal("payroll", Property(sqlApp, "Database Name"));
            Assert.Equal("sql01", Property(sqlApp, "SQL Server Name"));
            Assert.Equal("tenant1", Property(sqlApp, "Azure Tenant Id"));
            // The group was saved with access node id 2 only, so the name shows the server filled
            // it in when listing.
            Assert.Equal("sqlproxy01", (string)sqlApp["accessNode"]["clientName"]);
            Assert.Equal("shop.example.com", Property(websiteApp, "Website Name"));
            Assert.Equal(7, (int)websiteApp["planEntity"]["planId"]);
            // A positive subclientId shows the server created a subclient for the saved app.
            Assert.True((int)websiteApp["subClientEntity"]["subclientId"] > 0);
        }

        [Fact]
        public async Task ClientGroup_AnswersOneGroupAndNoInfoForAnUnknownId()
        {
            JsonNode listed = await CreateGroup("Single");
            int nClientGroupId = (int)listed["clientGroup"]["clientGroupId"];

            JsonNode group = (await Send(HttpMethod.Get, "ClientGroups/" + nClientGroupId))["distSystemClientGroupInfo"];
            Assert.Equal("Single", (string)group["clientGroup"]["clientGroupName"]);
            Assert.Equal((int)App(listed, 81)["subClientEntity"]["instanceId"], (int)App(group, 81)["subClientEntity"]["instanceId"]);
            Assert.Equal(2, group["distributedSystemAppInfoList"].AsArray().Count);
            // The JsonNode indexer gives null both for a JSON null and for a missing member, so
            // either answer passes.
            Assert.Null((await Send(HttpMethod.Get, "ClientGroups/99999"))["distSystemClientGroupInfo"]);
        }

        [Fact]
        public async Task SaveClientGroup_CreatesUpdatesAndDeletesItsApps()
        {
            JsonNode group = await CreateGroup("Saved");
            // App returns the node inside group, so these edits change the JSON that SaveGroupInfo
            // sends back.
            App(group, 301)["operationType"] = "eUpdate";
            App(group, 301)["properties"][0]["value"] = "new.example.com";
            Assert.Equal(0, (int)(await SaveGroupInfo(group))["errorCode"]);

            // Reading the group again before each edit starts the next save from the server's
            // current state.
            group = await FindGroup("Saved");
            Assert.Equal("new.example.com", Property(App(group, 301), "Website Name"));
            App(group, 81)["operationType"] = "eUpdate";
            App(group, 81)["properties"][0]["value"] = "payroll2";
            Assert.Equal(0, (int)(await SaveGroupInfo(group))["errorCode"]);

            group = await FindGroup("Saved");
            Assert.Equal("payroll2", Property(App(group, 81), "Database Name"));
            foreach (JsonNode app in group["distributedSystemAppInfoList"].AsArray())
            {
                app["operationType"] = "eDelete";
            }

            Assert.Equal(0, (int)(await SaveGroupInfo(group))["errorCode"]);
            // Deleting every app of a group removes the group from the list as well.
            Assert.Null(await FindGroup("Saved"));

            // The second part checks that apps can be added to an existing group by saving with
            // its clientGroupId instead of a name.
            await Save(SaveBody("\"clientGroupName\":\"Later\"", WebsiteApp("later.example.com")));
            int nClientGroupId = (int)(await FindGroup("Later"))["clientGroup"]["clientGroupId"];
            Assert.Equal(0, (int)(await Save(SaveBody("\"clientGroupId\":" + nClientGroupId, SqlApp(4, "added"))))["errorCode"]);
            Assert.Equal("added", Property(App(await FindGroup("Later"), 81), "Database Name"));
        }

        [Fact]
        public async Task SaveClientGroup_AnswersTheCodesOwnMessagesForMistakes()
        {
            await CreateGroup("Taken");

            // An empty string body, which Send still attaches as content, is answered with
            // "Request is not valid."
            Assert.Contains("Request is not valid.", (string)(await Save(""))["errorMessage"]);
            Assert.Contains("Content cannot be null.", (string)(await Save(SaveBody("\"clientGroupName\":\"NoContent\"", WebsiteApp(""))))["errorMessage"]);
            // Access node 99 is not among the nodes the server knows. The 81 in the message is the
            // app type id.
            Assert.Contains("Failed to create a client for 81.", (string)(await Save(SaveBody("\"clientGroupName\":\"BadNode\"", SqlApp(99, "db"))))["errorMessage"]);
            // The duplicate name was created at the start of this test, so the second create is
            // refused.
            Assert.Contains("Failed to create a client group.", (string)(await Save(SaveBody("\"clientGroupName\":\"Taken\"", WebsiteApp("w"))))["errorMessage"]);
        }

        [Fact]
        public async Task DeleteClientGroup_RemovesTheGroupAndItsClients()
        {
            int nClientGroupId = (int)(await CreateGroup("Deleted"))["clientGroup"]["clientGroupId"];

            Assert.Equal(0, (int)(await Send(HttpMethod.Delete, "ClientGroups/" + nClientGroupId))["errorCode"]);
            Assert.Null(await FindGroup("Deleted"));
            // Deleting the same id a second time fails because the group no longer exists, yet
            // still returns HTTP 200.
            Assert.Contains("Failed to get client group info.", (string)(await Send(HttpMethod.Delete, "ClientGroups/" + nClientGroupId))["errorMessage"]);
        }

        [Fact]
        public async Task Backup_SubmitsAJobForEachApp()
        {
            int nClientGroupId = (int)(await CreateGroup("BackedUp"))["clientGroup"]["clientGroupId"];

            // Only the errorCode is checked here, not the number of jobs submitted.
            Assert.Equal(0, (int)(await Send(HttpMethod.Post, "ClientGroups/" + nClientGroupId + "/Action/Backup"))["errorCode"]);
            Assert.Contains("Failed to get client group info.", (string)(await Send(HttpMethod.Post, "ClientGroups/99999/Action/Backup"))["errorMessage"]);
        }

        [Fact]
        public async Task Restore_SubmitsAJobForEachApp()
        {
            int nClientGroupId = (int)(await CreateGroup("Restored"))["clientGroup"]["clientGroupId"];

            // The unknown id 99999 gives the same lookup error as the backup action.
            Assert.Equal(0, (int)(await Send(HttpMethod.Post, "ClientGroups/" + nClientGroupId + "/Action/Restore"))["errorCode"]);
            Assert.Contains("Failed to get client group info.", (string)(await Send(HttpMethod.Post, "ClientGroups/99999/Action/Restore"))["errorMessage"]);
        }
    }
}
