/*
 * Posts the typed credentials as JSON to the back end's v2 login endpoint and, on an "OK" reply
 * that carries a data object, copies the user, role, extension, full name and tokens into the
 * public statics. It then starts the telephony stack, prepares the web API and the audio devices,
 * loads break reasons for agents, shows the dashboard and hides itself. A refused reply or any
 * exception shows a message box instead, and the button is enabled again.
 */
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Text;
using System.Windows.Forms;

namespace TaldeLia
{
    /// <summary>
    /// The start form. A good login fills the statics that the rest of the program reads, starts
    /// the telephony stack and the dashboard, and then hides itself. It stays open, because it is
    /// Application.OpenForms[0] and the form of Application.Run.
    /// </summary>
    public partial class Login : Form
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Login));

        /// <summary>
        /// These start empty and are written only on a successful login, so a refused or failed
        /// attempt leaves the previous values in place.
        /// </summary>
        public static string loginUserName = "";
        public static string loginPassword = "";
        public static string loginUserRole = "";
        public static string loginExtension = "";
        public static string loginApiFullName = "";
        public static string token = "";
        public static string refreshToken = "";
        /// <summary>
        /// The login reply's data object, posted to the embedded portal after every navigation.
        /// </summary>
        public static object DataToSend;

        /// <summary>
        /// The envelope of every back-end reply.
        /// </summary>
        public class LoginApiResponseModel
        {
            public string status { get; set; }
            public string message { get; set; }
            public string messageDetail { get; set; }
            public object data { get; set; }
        }

        public Login()
        {
            InitializeComponent();
            this.Text = ConfigureProperties.appName + " Login";
        }

        private async void btnLogin_Click(object sender, EventArgs e)
        {
            string userName = txtUserName.Text.Trim();
            string password = txtPassword.Text;
            // Only the user name is trimmed; the password is sent exactly as typed, so leading or
            // trailing spaces count.
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
            {
                MessageBox.Show("Please enter user name and password.", "Login", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Disabled while the request is pending so a second click cannot start a parallel
            // login; the finally block enables it again on every path, success included.
            btnLogin.Enabled = false;
            try
            {
                string url = $"{WebApi.scheme}://{ConfigureProperties.domain}/services/api/v2/user/login";
                string body = JsonConvert.SerializeObject(new { username = userName, password = password });
                LoginApiResponseModel result;
                using (HttpClient client = new HttpClient())
                {
                    // The HTTP status is not checked: the body is parsed whatever it is, and a
                    // body that is not the JSON envelope throws into the catch below.
                    HttpResponseMessage response = await client.PostAsync(url, new StringContent(body, Encoding.UTF8, "application/json"));
                    result = JsonConvert.DeserializeObject<LoginApiResponseModel>(await response.Content.ReadAsStringAsync());
                }

                // A JSON object in data deserializes into a JObject; any other shape (string,
                // array, null) gives null here and counts as a refusal.
                JObject data = result?.data as JObject;
                if (result == null || result.status != "OK" || data == null)
                {
                    log.Info("Login refused for user:" + userName + " message:" + result?.messageDetail);
                    // Prefers messageDetail and falls back to message; for example, messageDetail
                    // "" with message "Invalid" shows "Login failed: Invalid".
                    MessageBox.Show("Login failed: " + (string.IsNullOrEmpty(result?.messageDetail) ? result?.message : result.messageDetail), "Login", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                loginUserName = userName;
                loginPassword = password;
                // A missing key casts to null, and the ?? turns it into "", so readers of these
                // statics never see null.
                loginUserRole = (string)data["role"] ?? "";
                loginExtension = (string)data["extension"] ?? "";
                loginApiFullName = (string)data["fullName"] ?? "";
                token = (string)data["token"] ?? "";
                refreshToken = (string)data["refreshToken"] ?? "";
                DataToSend = data;
                ConfigureProperties.username = loginUserName;
                log.Info(string.Format("Login successful user:{0} role:{1} extension:{2}", loginUserName, loginUserRole, loginExtension));

                // The statics and ConfigureProperties.username are set before this point, so
                // anything started from here reads this login's values.
                pjsua2xamarin.TelephonyApplication.start();
                pjsua2xamarin.TelephonyApplication.webApi.SetLoginMode();
                pjsua2xamarin.TelephonyApplication.webApi.loadActionableCode();
                pjsua2xamarin.TelephonyApplication.dashBoard.FetchAvailableDefaultAudioDevice();
                pjsua2xamarin.TelephonyApplication.InitializeAudioDevice();
                // The break reasons fill the agent's Break/Pause menu.
                if (loginUserRole == "ROLE_AGENT")
                {
                    pjsua2xamarin.TelephonyApplication.dashBoard.btnbreakpause_Click1();
                }
                pjsua2xamarin.TelephonyApplication.showDashBoard();
                this.Hide();
            }
            catch (Exception ex)
            {
                // The full exception, with its stack trace, goes to the log; the user sees only
                // its message.
                log.Error(string.Format("Error in Login Error:{0}", ex));
                MessageBox.Show("Login failed: " + ex.Message, "Login", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                btnLogin.Enabled = true;
            }
        }
    }
}
