/*
 * Wraps the command server's JSON API as static async calls that share one HttpClient with a
 * cookie container, so any cookies the server sets are sent again on later calls. Each endpoint
 * method appends a path beginning with 2/ to a base address, posts a request object as JSON, and
 * treats any status other than 200 OK as failure, returning null or false rather than throwing.
 * Successful bodies are deserialised into EmsCommandLib types, and the Add methods also copy the
 * new ID back into the object they posted. Test is the only endpoint call that takes its base
 * address as a parameter; the others read GlobalSettings.CommandServerAddress. The download and
 * upload helpers take a full Uri and do not go through that status check.
 */
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Formatting;
using System.Threading.Tasks;
using System.Windows.Forms;

using EmsCommandLib;
using EmsCommandLib.EMS;
using EmsCommandLib.CMS;
using EmsCommandLib.EMS.Request;
using EmsCommandLib.EMS.Response;

namespace EmsCommandCenter
{
    public class WebOperations
    {
        /// <summary>
        /// One client for the whole process; its CookieContainer carries cookies between calls, so
        /// every method below shares whatever session state the server keeps through them.
        /// </summary>
        private static HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
        public static async Task<TestResponse> Test(string serverAddress)
        {
            var builder = new UriBuilder(serverAddress + "2/test");
            using (var response = await client.PostAsJsonAsync(builder.Uri, new TestRequest
            {
                Challenge = Guid.NewGuid().ToString()
            }))
            {

                // Only exactly 200 counts as success; any other status, including other 2xx codes,
                // yields null. Network and deserialisation errors are not caught and propagate as
                // exceptions.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return null;
                }

                return await response.Content.ReadAsAsync<TestResponse>();
            }
        }
        public static async Task<LoginResponse> Login(string userName, string password)
        {
            var builder = new UriBuilder(GlobalSettings.CommandServerAddress + "2/login");
            using (var response = await client.PostAsJsonAsync(builder.Uri, new LoginRequest { Username = userName, Password = password }))
            {
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return null;
                }

                return await response.Content.ReadAsAsync<LoginResponse>();
            }
        }
        public static async Task<SelectCompanyResponse> SelectCompany(int companyID)
        {
            var builder = new UriBuilder(GlobalSettings.CommandServerAddress + "2/selectCompany");
            using (var response = await client.PostAsJsonAsync(builder.Uri, new SelectCompanyRequest
            {
                CompanyID = companyID
            }))
            {

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return null;
                }

                return await response.Content.ReadAsAsync<SelectCompanyResponse>();
            }
        }
        
        /// <summary>
        /// companyID is optional and a null value is still posted as a CompanyRequest with a null
        /// CompanyID; the same optional-company pattern is used by ResetTempDisplayGroups,
        /// SendDisplayGroupsForApproval, LoadDisplayGroupApproval, ApproveDisplayGroup and
        /// Displays.
        /// </summary>
        public static async Task<List<EmsDisplayGroup>> DisplayGroups(int? companyID = null)
        {
            var builder = new UriBuilder(GlobalSettings.CommandServerAddress + "2/groups");
            using (var response = await client.PostAsJsonAsync(builder.Uri, new CompanyRequest { CompanyID = companyID }))
            {

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return null;
                }

                return await response.Content.ReadAsAsync<List<EmsDisplayGroup>>();
            }
        }
        public static async Task<EmsDisplayGroup> DisplayGroup(int displayGroupID)
        {
            var builder = new UriBuilder(GlobalSettings.CommandServerAddress + "2/group");
            using (var response = await client.PostAsJsonAsync(builder.Uri, new SelectRequest { ID = displayGroupID }))
            {

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return null;
                }

                return await response.Content.ReadAsAsync<EmsDisplayGroup>();
            }
        }
        /// <summary>
        /// On 200 with an ID in the reply, that ID is written into displayGroup.DisplayGroupID so
        /// the caller's object matches the new server record. A 200 whose body has no ID returns
        /// null and leaves the object unchanged, the same result the caller sees for a failed
        /// status.
        /// </summary>
        public static async Task<int?> AddDisplayGroup(EmsDisplayGroup displayGroup)
        {
            var builder = new UriBuilder(GlobalSettings.CommandServerAddress + "2/addgroup");
            using (var response = await client.PostAsJsonAsync(builder.Uri, displayGroup))
            {

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return null;
                }

                AddResponse result = await response.Content.ReadAsAsync<AddResponse>();

                // The null-conditional covers a body that deserialises to null, such as an empty
                // reply.
                int? newDisplayGroupID = result?.ID;

                if (newDisplayGroupID != null)
                {
                    displayGroup.DisplayGroupID = newDisplayGroupID.Value;
                }

                return newDisplayGroupID;
            }
        }
        /// <summary>
        /// Success is judged by status code alone; the response body is never read.
        /// </summary>
        public static async Task<bool> UpdateDisplayGroup(EmsDisplayGroup displayGroup)
        {
            var builder = new UriBuilder(GlobalSettings.CommandServerAddress + "2/updategroup");
            using (var response = await client.PostAsJsonAsync(builder.Uri, displayGroup))
            {

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return false;
                }

                return true;
            }
        }
        public static async Task<bool> DeleteDisplayGroup(int displayGroupID)
        {
            var builder = new UriBuilder(GlobalSettings.CommandServerAddress + "2/deletegroup");
            using (var response = await client.PostAsJsonAsync(builder.Uri, new SelectRequest { ID = displayGroupID }))
            {

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return false;
                }

                return true;
            }
        }
        /// <summary>
        /// Reply shape for resetgroups: the group list and the display list come back together in
        /// one body.
        /// </summary>
        public class ResetTempDisplayGroupResponse
        {
            public List<EmsDisplayGroup> DisplayGroups { get; set; }
            public List<EmsDisplay> Displays { get; set; }
        }

        public static async Task<ResetTempDisplayGroupResponse> ResetTempDisplayGroups(int? companyID = null)
        {
            var builder = new UriBuilder(GlobalSettings.CommandServerAddress + "2/resetgroups");
            using (var response = await client.PostAsJsonAsync(builder.Uri, new CompanyRequest { CompanyID = companyID }))
            {

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return null;
                }

                return await response.Content.ReadAsAsync<ResetTempDisplayGroupResponse>();
            }
        }

        public static async Task<bool> SendDisplayGroupsForApproval(int? companyID = null)
        {
            var builder = new UriBuilder(GlobalSettings.CommandServerAddress + "2/SendGroupsForApproval");
            using (var response = await client.PostAsJsonAsync(builder.Uri, new CompanyRequest { CompanyID = companyID }))
            {

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return false;
                }

                return true;
            }
        }

        public static async Task<DisplayGroupApprovalResponse> LoadDisplayGroupApproval(int? companyID = null)
        {
            var builder = new UriBuilder(GlobalSettings.CommandServerAddress + "2/DisplayGroupApproval");
            using (var response = await client.PostAsJsonAsync(builder.Uri, new CompanyRequest { CompanyID = companyID }))
            {

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return null;
                }

                return await response.Content.ReadAsAsync<DisplayGroupApprovalResponse>();
            }
        }

        /// <summary>
        /// The file name and optional company ID travel together in one ApproveDisplayGroupRequest;
        /// the result is true only on 200.
        /// </summary>
        public static async Task<bool> ApproveDisplayGroup(string approvingFileName, int? companyID = null)
        {
            var builder = new UriBuilder(GlobalSettings.CommandServerAddress + "2/ApproveDisplayGroup");
            using (var response = await client.PostAsJsonAsync(builder.Uri, new ApproveDisplayGroupRequest { CompanyID = companyID, ApprovingFileName = approvingFileName }))
            {

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return false;
                }

                return true;
            }
        }


        public static async Task<List<EmsDisplay>> Displays(int? companyID = null)
        {
            var builder = new UriBuilder(GlobalSettings.CommandServerAddress + "2/displays");
            using (var response = await client.PostAsJsonAsync(builder.Uri, new CompanyRequest { CompanyID = companyID }))
            {

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return null;
                }

                return await response.Content.ReadAsAsync<List<EmsDisplay>>();
            }
        }

        public static async Task<EmsDisplay> Display(int displayID)
        {
            var builder = new UriBuilder(GlobalSettings.CommandServerAddress + "2/display");
            using (var response = await client.PostAsJsonAsync(builder.Uri, new SelectRequest { ID = displayID }))
            {

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return null;
                }

                return await response.Content.ReadAsAsync<EmsDisplay>();
            }
        }
        public static async Task<List<EmsDisplay>> DisplaysInGroup(int displayGroupID)
        {
            var builder = new UriBuilder(GlobalSettings.CommandServerAddress + "2/displaysInGroup");
            using (var response = await client.PostAsJsonAsync(builder.Uri, new SelectRequest { ID = displayGroupID }))
            {

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return null;
                }

                return await response.Content.ReadAsAsync<List<EmsDisplay>>();
            }
        }
        /// <summary>
        /// Same ID write-back as AddDisplayGroup, here into display.DisplayID.
        /// </summary>
        public static async Task<int?> AddDisplay(EmsDisplay display)
        {
            var builder = new UriBuilder(GlobalSettings.CommandServerAddress + "2/adddisplay");
            using (var response = await client.PostAsJsonAsync(builder.Uri, display))
            {

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return null;
                }

                AddResponse result = await response.Content.ReadAsAsync<AddResponse>();

                int? newDisplayID = result?.ID;

                if (newDisplayID != null)
                {
                    display.DisplayID = newDisplayID.Value;
                }

                return newDisplayID;
            }
        }
        public static async Task<bool> UpdateDisplay(EmsDisplay display)
        {
            var builder = new UriBuilder(GlobalSettings.CommandServerAddress + "2/updatedisplay");
            using (var response = await client.PostAsJsonAsync(builder.Uri, display))
            {

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return false;
                }

                return true;
            }
        }
        public static async Task<bool> DeleteDisplay(int displayID)
        {
            var builder = new UriBuilder(GlobalSettings.CommandServerAddress + "2/deletedisplay");
            using (var response = await client.PostAsJsonAsync(builder.Uri, new SelectRequest { ID = displayID }))
            {

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// The reply is deserialised as a LoginResponse, the same type Login returns; null on any
        /// non-200 status.
        /// </summary>
        public static async Task<LoginResponse> IsPublishToStagingEnabled(int companyID, int userID)
        {
            var builder = new UriBuilder(GlobalSettings.CommandServerAddress + "2/isPublishToStagingEnabled");
            using (var response = await client.PostAsJsonAsync(builder.Uri, new PublishToStagingRequest { CompanyID = companyID, UserID = userID }))
            {
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return null;
                }

                return await response.Content.ReadAsAsync<LoginResponse>();
            }
        }
        /// <summary>
        /// A null nextPublish is sent as a JSON null in the SchedulePublishRequest rather than
        /// being left out.
        /// </summary>
        public static async Task<bool> SchedulePublish(int displayGroupID, DateTime? nextPublish)
        {
            var builder = new UriBuilder(GlobalSettings.CommandServerAddress + "2/schedulePublish");
            using (var response = await client.PostAsJsonAsync(builder.Uri, new SchedulePublishRequest { DisplayGroupID = displayGroupID, NextPublish = nextPublish }))
            {
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return false;
                }

                return true;
            }
        }
        /// <summary>
        /// Streams the body straight to disk, and FileMode.Create overwrites any existing file.
        /// GetStreamAsync throws on a non-success status instead of returning null as the endpoint
        /// methods do.
        /// </summary>
        public static async Task DownloadFile(Uri uri, string fileName)
        {
            using (var s = await client.GetStreamAsync(uri))
            {
                using (var fs = new FileStream(fileName, FileMode.Create))
                {
                    await s.CopyToAsync(fs);
                }
            }
        }
        /// <summary>
        /// GetStringAsync throws HttpRequestException on a non-success status rather than returning
        /// null.
        /// </summary>
        public static async Task<string> DownloadString(Uri uri)
        {
            return await client.GetStringAsync(uri);
        }
        /// <summary>
        /// Posts the file's raw bytes as the request body; the FileStream stays open until the post
        /// completes, and the returned response is not inspected.
        /// </summary>
        public static async Task UploadFile(Uri uri, string fileName)
        {
            using (var fs = new FileStream(fileName, FileMode.Open))
            {
                await client.PostAsync(uri, new StreamContent(fs));
            }
        }
        /// <summary>
        /// StringContent sends data as UTF-8 text/plain by default; the returned response is not
        /// inspected.
        /// </summary>
        public static async Task UploadString(Uri uri, string data)
        {
            await client.PostAsync(uri, new StringContent(data));
        }
        /// <summary>
        /// After a 200 reply, each FdoDict entry's FullPath is rebased under
        /// GlobalSettings.WorkFolder, so Media\a.png with WorkFolder C:\Work becomes
        /// C:\Work\Media\a.png; a path that is already absolute comes back unchanged from
        /// Path.Combine. displayGroupID defaults to 0 when not given.
        /// </summary>
        public static async Task<EmsPlaylist> ReadPlaylist(string playlistFile, int displayGroupID = 0)
        {
            var builder = new UriBuilder(GlobalSettings.CommandServerAddress + "2/readPlaylist");
            using (var response = await client.PostAsJsonAsync(builder.Uri, new ReadPlaylistRequest 
            { 
                PlaylistFile = playlistFile, DisplayGroupID = displayGroupID
            }))
            {
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return null;
                }

                var playlist = await response.Content.ReadAsAsync<EmsPlaylist>();

                foreach (var item in playlist.FdoDict)
                {
                    item.Value.FullPath = Path.Combine(GlobalSettings.WorkFolder, item.Value.FullPath);
                }

                return playlist;
            }
        }

        /// <summary>
        /// An empty JSON object is posted as the body; the reply is the list of report assets, or
        /// null on any non-200 status.
        /// </summary>
        public static async Task<List<CmsAsset>> ListReports()
        {
            var builder = new UriBuilder(GlobalSettings.CommandServerAddress + "2/listReports");
            using (var response = await client.PostAsJsonAsync(builder.Uri, new object()))
            {

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    return null;
                }

                return await response.Content.ReadAsAsync<List<CmsAsset>>();
            }
        }
    }
}
