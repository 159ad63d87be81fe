// Stand-in of the remote API (not the product's server): sign-in, sign up, profile, server time, social login.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;

namespace CloudServer
{
    public partial class CloudServer
    {
        private static readonly string[] privateColumns = { "password", "avatardata", "devices", "activated", "socials" };

        private void AreaSignIn()
        {
            Route("POST", "/user/authenticate", Authenticate, false);
            Route("POST", "/user/profile", SignUp, false);
            Route("GET", "/user/profile", r => Profile(OwnAccount(r)));
            Route("PUT", "/user/profile", UpdateProfile);
            Route("GET", "/utility/servertime", r => (DateTime.UtcNow + ClockOffset - new DateTime(1970, 1, 1)).TotalMilliseconds / 1000.0, false);
            Route("GET", "/user/nickavailable", r => State.Find("accounts", "username", r.Need("username")) == null, false);
            Route("POST", "/user/socials/initlogin", r => ApiUrl + "socials/authorize?mode=login&service=" + HttpUtility.UrlEncode(r.Need("service")), false);
            Route("GET", "/socials/authorize", SocialAuthorize, false);
            Route("GET", "/socials/done", r => "signed in, close this window", false);
            Route("POST", "/user/socials/finishlogin", SocialFinishLogin, false);
            Route("PUT", "/user/socials/activateaccount", r => { OwnAccount(r)["activated"] = true; return null; });
        }

        /// <summary>Test setting: how far the server's clock runs ahead of this machine's.</summary>
        public TimeSpan ClockOffset { get; set; }

        public static string Hash(string password)
        {
            using (var sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(password)).Select(b => b.ToString("x2")));
        }

        private object Authenticate(CloudRequest r)
        {
            JObject account = State.Find("accounts", "username", r.Need("username"));
            if (account == null)
                throw new ApiError(4010, "unknown user name");
            if ((string)account["password"] != Hash(r.Need("password")))
                throw new ApiError(4012, "wrong password");
            NoteDevice(account, r);
            return SignedIn(account);
        }

        private object SignUp(CloudRequest r)
        {
            string username = r["username"], email = r["email"], password = r["password"];
            if (string.IsNullOrWhiteSpace(username) || State.Find("accounts", "username", username) != null)
                throw new ApiError(4010, "user name empty or taken");
            if (string.IsNullOrEmpty(email) || !email.Contains("@"))
                throw new ApiError(4011, "invalid email");
            if (string.IsNullOrEmpty(password) || password.Length < 3) // as the client's sign-up form (SignUpViewModel)
                throw new ApiError(4012, "password too short");
            if (State.Find("accounts", "email", email) != null)
                throw new ApiError(4069, "email already registered");
            JObject account = NewAccount(username, email);
            account["password"] = Hash(password);
            foreach (string key in new[] { "birthdate", "sex", "sportid", "countryid", "lastname", "firstname" })
                if (r[key] != null)
                    account[key] = r[key];
            return SignedIn(account);
        }

        private JObject NewAccount(string username, string email)
        {
            var account = new JObject
            {
                ["userid"] = State.NextId("accounts", "userid"),
                ["lastupdate"] = State.Stamp(),
                ["username"] = username,
                ["email"] = email,
                ["activated"] = true,
                ["units"] = "metric",
                ["subscription"] = new JObject { ["type"] = "FREE", ["days"] = 0, ["device_allowed"] = true, ["serialnumber"] = null },
                ["careerlevel"] = new JObject { ["order"] = 1, ["name"] = "Rookie", ["performance"] = 0, ["levelscount"] = 5 },
                ["careerlevel_next"] = new JObject { ["order"] = 2, ["name"] = "Amateur", ["performance"] = 0, ["levelscount"] = 5 },
            };
            State.Table("accounts").Add(account);
            return account;
        }

        private object SignedIn(JObject account, bool? newAccount = null)
        {
            var token = new JObject { ["key"] = Guid.NewGuid().ToString("N"), ["secret"] = Guid.NewGuid().ToString("N"), ["userid"] = account["userid"] };
            State.Table("tokens").Add(token);
            var reply = new JObject { ["accesstoken"] = new JObject { ["key"] = token["key"], ["secret"] = token["secret"] }, ["userprofile"] = Profile(account) };
            if (newAccount.HasValue)
                reply["newaccount"] = newAccount.Value;
            return reply;
        }

        /// <summary>The profile as the API shows it: the account row less its private columns.</summary>
        public static JObject Profile(JObject account)
        {
            var profile = (JObject)account.DeepClone();
            foreach (string key in privateColumns)
                profile.Remove(key);
            return profile;
        }

        /// <summary>The signed-in account, checked against a "userid" parameter when one is sent.</summary>
        private static JObject OwnAccount(CloudRequest r)
        {
            if (r["userid"] != null && r.Int("userid") != r.UserId)
                throw new ApiError(4030, "not your account", 403);
            return r.User;
        }

        private static void NoteDevice(JObject account, CloudRequest r)
        {
            if (string.IsNullOrEmpty(r["deviceid"]))
                return;
            if (!(account["devices"] is JObject devices))
                account["devices"] = devices = new JObject();
            devices[r["deviceid"]] = r["devicename"] ?? "";
        }

        private object UpdateProfile(CloudRequest r)
        {
            JObject account = OwnAccount(r);
            string username = r["username"];
            JObject other = username == null ? null : State.Find("accounts", "username", username);
            if (string.IsNullOrWhiteSpace(username) || (other != null && other != account))
                throw new ApiError(4010, "user name empty or taken");
            foreach (string key in new[] { "username", "email", "birthdate", "lastname", "firstname", "units", "countryid", "sex", "lang", "access" })
                if (r[key] != null)
                    account[key] = r[key];
            foreach (string key in new[] { "weight", "height", "ftp", "vo2max", "resthr", "maxhr", "sportid" })
                if (r[key] != null)
                    account[key] = double.Parse(r[key], System.Globalization.CultureInfo.InvariantCulture);
            if (r["avatar"] != null)
            {
                account["avatardata"] = r["avatar"];
                account["avatar"] = ApiUrl + "avatar/" + account["userid"] + "?v=" + Guid.NewGuid().ToString("N");
            }
            NoteDevice(account, r);
            account["lastupdate"] = State.Stamp((long)account["lastupdate"]);
            return account["lastupdate"];
        }

        /// <summary>
        /// The provider's sign-in page of the stand-in: it signs in as social user "as" (default
        /// "rider") and redirects to an evrinia host with code (oauth_token + oauth_verifier for Twitter).
        /// </summary>
        private object SocialAuthorize(CloudRequest r)
        {
            string service = r.Need("service");
            var grant = new JObject { ["code"] = Guid.NewGuid().ToString("N"), ["verifier"] = Guid.NewGuid().ToString("N").Substring(0, 8), ["service"] = service, ["socialuser"] = r["as"] ?? "rider" };
            State.Table("socialgrants").Add(grant);
            string query = service == "Twitter" ? "oauth_token=" + grant["code"] + "&oauth_verifier=" + grant["verifier"] : "code=" + grant["code"];
            return new CloudRedirect("http://evrinia.localhost:" + Port + "/socials/done?" + query);
        }

        /// <summary>Takes a grant of SocialAuthorize once; throws 4013 when unknown or not matching.</summary>
        private JObject TakeGrant(CloudRequest r)
        {
            string service = r.Need("service");
            JObject grant = State.Find("socialgrants", "code", r.Need("token"));
            if (grant == null || (string)grant["service"] != service || (service == "Twitter" && (string)grant["verifier"] != r["verifier"]))
                throw new ApiError(4013, "invalid social token");
            grant.Remove();
            return grant;
        }

        private object SocialFinishLogin(CloudRequest r)
        {
            JObject grant = TakeGrant(r);
            string social = grant["service"] + ":" + grant["socialuser"];
            JObject account = State.Table("accounts").OfType<JObject>().FirstOrDefault(a => a["socials"] is JArray s && s.Any(x => (string)x == social));
            bool isNew = account == null;
            if (isNew)
            {
                string name = (string)grant["socialuser"];
                while (State.Find("accounts", "username", name) != null)
                    name += "1";
                account = NewAccount(name, "");
                account["activated"] = false;
                account["socials"] = new JArray(social);
            }
            return SignedIn(account, isNew);
        }
    }
}
