using log4net;
using Newtonsoft.Json;
using pjsua2xamarin;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace TaldeLia
{
    /// <summary>
    /// Loads the global directory (GDC) from the back end into the local contact store.
    /// </summary>
    public class contacts
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(contacts));

        /// <summary>
        /// Fetches the global directory, replaces the stored GDC rows with it and answers the
        /// contacts the logged-in user sees. When the fetch fails, the stored rows are kept and
        /// answered.
        /// </summary>
        public async Task<List<ContactInfo>> LoadContactGridData()
        {
            try
            {
                ApiResponse<ContactInfo> directory = await FetchGlobalDirectory();
                if (directory != null && directory.status == "OK" && directory.data != null)
                {
                    log.Info("Global Directory fetched, contacts:" + directory.data.Count);
                    await DatabaseHelper.Instance.deleteContact();
                    await DatabaseHelper.Instance.InsertContact(directory);
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in LoadContactGridData Error:{0}", ex));
            }
            return await DatabaseHelper.Instance.FetchContacts(Login.loginUserName);
        }

        /// <summary>
        /// Reloads the global directory and replaces the dashboard's contact list. The caller does
        /// not await and shows the list right after, so this returns only when the reload is done.
        /// The work runs on a pool thread, so blocking the UI thread here cannot deadlock.
        /// </summary>
        public void LoadingConatct()
        {
            try
            {
                List<ContactInfo> contactList = Task.Run(() => LoadContactGridData()).Result;
                TelephonyApplication.dashBoard.contactlist = contactList;
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error in LoadingConatct Error:{0}", ex));
            }
        }

        private async Task<ApiResponse<ContactInfo>> FetchGlobalDirectory()
        {
            using (HttpClient client = new HttpClient())
            {
                client.Timeout = TimeSpan.FromSeconds(10);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", Login.token);

                HttpResponseMessage response =
                    await client.PostAsync($"{WebApi.scheme}://{ConfigureProperties.domain}/services/api/v2/directory/listAll", null);
                string body = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    log.Error("Global Directory fetch failed, status:" + (int)response.StatusCode + " body:" + body);
                    return null;
                }
                return JsonConvert.DeserializeObject<ApiResponse<ContactInfo>>(body);
            }
        }
    }
}
