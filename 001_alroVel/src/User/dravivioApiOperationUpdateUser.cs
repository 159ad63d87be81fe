/*
 * Builds the PUT request that sends the local user profile to "/user/profile" and reads back one
 * long number. The constructor keeps the user and an optional device id and name. SetUpParameters
 * turns each profile field into a named parameter and puts fixed fallback text in place of empty
 * or unset fields. ParseResult converts the JSON reply, and the user synchronizer stores that
 * number as the user's UpdateTimestamp after a successful push.
 */
using System;
using System.Net.Http;
using alroVel.Api;
using alroVel.Cache;
using alroVel.IO;
using System.Net.Json;

using System.Xml.Serialization;

namespace alroVel.User
{
    public class dravivioApiOperationUpdateUser : dravivioApiOperation<long>
    {
        /// <summary>
        /// Typed reference that SetUpParameters reads the profile fields from; the same object is
        /// also passed to the base constructor.
        /// </summary>
        dravivioUser user;
        /// <summary>
        /// Both device values are optional: if a value is null or empty, its parameter is left out
        /// of the request.
        /// </summary>
        private string _deviceId;
        private string _deviceName;

        public dravivioApiOperationUpdateUser(dravivioUser user, string deviceId, string deviceName) : base(user)
        {
            this.user = user;
            _deviceId = deviceId;
            _deviceName = deviceName;
        }

        protected override string MethodUri
        {
            get { return "/user/profile"; }
        }

        protected override HttpMethod HttpMethod
        {
            get { return HttpMethod.Put; }
        }

        protected override void SetUpParameters()
        {
            parameters.Add(new QueryParameter("userid", dravivioJsonConvertor.Format(user.Id)));
            parameters.Add(new QueryParameter("username", user.UserName));
            // Some string fields fall back to fixed text. An empty Email is sent as "-", an empty
            // LastName is replaced by UserName, and a BirthDate still at DateTime.MinValue is sent
            // as "1980-01-01". Any other date is sent as yyyy-MM-dd, so 5 March 1990 becomes
            // "1990-03-05".
            parameters.Add(new QueryParameter("email", string.IsNullOrEmpty(user.Email) ? "-" : user.Email));
            parameters.Add(new QueryParameter("birthdate", user.BirthDate == DateTime.MinValue ? "1980-01-01" : user.BirthDate.ToString("yyyy-MM-dd")));

            parameters.Add(new QueryParameter("lastname", string.IsNullOrEmpty(user.LastName) ? user.UserName : user.LastName));
            parameters.Add(new QueryParameter("firstname", string.IsNullOrEmpty(user.FirstName) ? "-" : user.FirstName));
            // Each enum maps to two fixed strings, and every value other than the one tested gets
            // the second string: anything not Metric is sent as "english-US", and anything not
            // Male is sent as "female".
            parameters.Add(new QueryParameter("units", user.UnitSystem == dravivioUser.dravivioUserUnitSystem.Metric ? "metric" : "english-US"));
            parameters.Add(new QueryParameter("countryid", string.IsNullOrEmpty(user.CountryCode) ? "us" : user.CountryCode));
            parameters.Add(new QueryParameter("sex", user.Gender == dravivioUser.dravivioUserGender.Male ? "male" : "female"));

            // Numeric fields are formatted as they are, with no fallback, so a zero value is
            // passed to Format unchanged.
            parameters.Add(new QueryParameter("weight", dravivioJsonConvertor.Format(user.Weight)));
            parameters.Add(new QueryParameter("height", dravivioJsonConvertor.Format(user.Height)));
            parameters.Add(new QueryParameter("ftp", dravivioJsonConvertor.Format(user.FTP)));
            parameters.Add(new QueryParameter("vo2max", dravivioJsonConvertor.Format(user.VO2Max)));
            parameters.Add(new QueryParameter("resthr", dravivioJsonConvertor.Format(user.RestHR)));
            parameters.Add(new QueryParameter("maxhr", dravivioJsonConvertor.Format(user.MaxHR)));
            parameters.Add(new QueryParameter("lang", string.IsNullOrEmpty(user.LanguageCode) ? "en" : user.LanguageCode));
            parameters.Add(new QueryParameter("access", user.AccountAccess  == dravivioUser.dravivioUserAccountAccess.PrivateAccess? "private": "public"));
            parameters.Add(new QueryParameter("sportid", dravivioJsonConvertor.Format(user.PreferedSportID)));

            // The avatar is uploaded only when there is a URL and AvatarChanged is set. The image
            // bytes come from the URL cache's LastInstance and are sent Base64-encoded. The
            // synchronizer clears AvatarChanged after a successful push, so an unchanged avatar is
            // not sent again.
            bool sendAvatar = !string.IsNullOrEmpty(user.AvatarURL) && user.AvatarChanged;
            if (sendAvatar)
            {
                dravivioURLCache cache = dravivioURLCache.LastInstance;
                parameters.Add(new QueryParameter("avatar", dravivioEncoder.ToBase64String(cache.GetData(user.AvatarURL))));
            }

            if (!string.IsNullOrEmpty(_deviceId))
            {
                parameters.Add(new QueryParameter("deviceid", _deviceId));
            }

            if (!string.IsNullOrEmpty(_deviceName))
            {
                parameters.Add(new QueryParameter("devicename", _deviceName));
            }
        }

        protected override long ParseResult(System.Net.Json.JsonObject json)
        {
            // The reply value is parsed as a long, and dravivioUserSynchronizer assigns it to
            // user.UpdateTimestamp.
            return dravivioJsonConvertor.ParseLong(json.GetValue());
        }

        public override bool IsErrorIgnored()
        {
            // Errors that the base class ignores stay ignored, and this operation also ignores
            // error code 4010.
            if (base.IsErrorIgnored()) {
                return true;
            }
            return ErrorCode == 4010;
        }
    }
}
