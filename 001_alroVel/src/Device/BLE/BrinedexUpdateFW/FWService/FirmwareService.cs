using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

using System.Net;
using System.Net.Json;
using alroVel.Device.BLE.BrinedexUpdateFW.Devices;
using alroVel.Api;
using alroVel.Device.BLE.BrinedexUpdateFW.IntelHex;
using alroVel.Properties;
using alroVel.IO;
using System.IO.Compression;
using System.Reflection;

namespace alroVel.Device.BLE.BrinedexUpdateFW.FWService
{
    /// <summary>
    /// Client for the JSON firmware web service. Every request is a single POST whose "act" field
    /// selects the operation, and every request except registration also carries the application
    /// key as "uuid".
    /// </summary>
    public class FirmwareService
    {
        const string API_KEY = "YOUR_API_KEY";
        const string FIRMWARE_URL = "https://files.firmware-service.example/software/api/v1/firmware.aspx";

        const string KEY_ACT = "act";
        const string KEY_UUID = "uuid";

        protected static log4net.ILog log = dravivioLogger.GetLogger(MethodInfo.GetCurrentMethod());

        string _appKey;
        /// <summary>
        /// Application specific shared secret key for 'Brinedex API'. 
        /// Must be set once from somewhere by calling with valid shared key. Get key by registering with FirmwareService email registration.
        /// After initializing, this key will be used for all public calls.
        /// </summary>
        string ApplicationKey
        {
            // The key is loaded lazily from the saved settings. If the settings hold no key, they
            // are read again on each access until registration saves one.
            get
            {
                if (string.IsNullOrEmpty(_appKey))
                {
                    _appKey = Settings.Default.BrinedexFWServiceAppKey;
                }
                return _appKey;
            }
        }

        /// <summary>
        /// Returning -1 means callers never send the "vis" field, because it is added only when the
        /// value is 0 or greater.
        /// </summary>
        int Permissions { get { return -1; } }

        /// <summary>
        /// Checks if the FW service is properly initialized, i.e. has an app key assigned
        /// </summary>
        public bool IsReady { get { return !string.IsNullOrEmpty(ApplicationKey); } }

        /// <summary>
        /// Try to initialize the web service (using current or default apps settings)
        /// Can be used repeatedly until successful
        /// If using default settings, valid email is required for initial registration.
        /// If initial registration is successful, the application key is stored in app settings for use on subsequent launches
        /// </summary>
        /// <param name="email">Your email address</param>
        /// <param name="appVersion">Application version name (VT?)</param>
        /// <param name="force">force a new registration (for dev use)</param>
        /// <returns>true of web service is properly initialized and ready to make requests</returns>
        public bool Initialize(string email, string appVersion, bool force = false)
        {
            // Returns true when a key already exists, or when registration succeeds. Network
            // failures return false without logging, while other errors are logged, so the caller
            // can retry later.
            try
            {
                // The non-short-circuit '|' evaluates ApplicationKey even when force is true. That
                // has no effect beyond the lazy settings read.
                if (string.IsNullOrEmpty(ApplicationKey) | force)
                {
                    // try register with default email address to get a valid app key
                    this.RegisterWithEmailAddress(email, appVersion);
                }

                return true;
            }
            catch (WebException)
            {
            }
            catch (Exception ex)
            {
                log.Error("Initialize error", ex);
            }
            return false;
        }

        /// <summary>
        /// Call the server with email info to register and obtain a server-side firmware space unique identifier for this user (aka applicationKey)
        /// The email address is arbitrary since we don't want to send email notification that takes work to manage unsubcribes, etc.
        /// Once obtained, the app key should be saved to user settings
        /// </summary>
        void RegisterWithEmailAddress(string emailAddress, string appVersion)
        {
            RegisterWithEmailAddress(emailAddress, "Windows", Environment.OSVersion.VersionString,
                "EvriNia", appVersion);
        }

        /// <summary>
        /// Call the server with email info to register and obtain a server-side firmware space unique identifier for this user (aka applicationKey)
        /// The email address is arbitrary since we don't want to send email notification that takes work to manage unsubcribes, etc.
        /// Once obtained, the app key should be saved to user settings
        /// </summary>
        void RegisterWithEmailAddress(string emailAddress, string operatingSystem, string osVersion, string applicationName, string applicationVersion)
        {
            JsonObjectCollection json = new JsonObjectCollection();
            json.Add(new JsonStringValue(KEY_ACT, "register"));
            json.Add(new JsonStringValue("email", emailAddress));
            json.Add(new JsonStringValue("os", operatingSystem));
            json.Add(new JsonStringValue("osVers", osVersion));
            json.Add(new JsonStringValue("app", applicationName));
            json.Add(new JsonStringValue("vers", applicationVersion));

            // A key returned by the server is persisted at once. Because _appKey is not reset
            // here, a forced re-registration does not update it for this instance while it already
            // holds a key.
            string applicationKey = JsonRequestFirmware(json).GetString(KEY_UUID, null);
            if (string.IsNullOrEmpty(applicationKey))
            {
                throw new FirmwareUpdateException("empty AppKey returned");
            }

            Settings.Default.BrinedexFWServiceAppKey = applicationKey;
            Settings.Default.Save();
        }


        /// <summary>
        /// Shortcut to POST to BEX3 firmware update webservice api.
        /// </summary>
        /// <param name="requestData">Parameters to POST</param>
        /// <returns>JSON POST result</returns>
        JsonObjectCollection JsonRequestFirmware(JsonObjectCollection requestData)
        {
            string url = dravivioApplicationBackendConfig.FirmwareServiceUrl;
            return JsonRequest(requestData, string.IsNullOrEmpty(url) ? FIRMWARE_URL : url);
        }

        JsonObjectCollection JsonRequest(JsonObjectCollection json, string url)
        {
            string strResponse = null;
            try
            {
                // This call adds "apikey" to the caller's own collection, so each collection is
                // expected to be sent only once.
                json.Add(new JsonStringValue("apikey", API_KEY));
                string jsonParams = json.ToString();

                HttpWebRequest request = WebRequest.CreateHttp(url);
                // Caching is disabled so that version and image queries always reach the server.
                request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                request.Method = "POST";
                request.ContentType = "application/json";
                using (StreamWriter swRequestWriter = new StreamWriter(request.GetRequestStream(), Encoding.UTF8))
                {
                    swRequestWriter.Write(jsonParams);
                }

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    strResponse = dravivioEncoder.WebResponseToString(response);
                }

                return (JsonObjectCollection)dravivioJsonConvertor.ParseJson(strResponse);
            }
            catch (Exception)
            {
                // Await/async exceptions can rollover and not caught as WebException, so use general exception (but rethrow WebException in deference)
                log.Warn(string.Format("FW web service json request failed with returned value: {0}", strResponse.SubstringMax(1000)));
                throw new WebException();
            }
        }

        [Obsolete("Use FindTrainerBda with serial number for unit being firmware updated", false)]
        public BrinedexBDA GetBdaFromSerialNumber(string serialNumber, int devFamily)
        {
            JsonObjectCollection json = new JsonObjectCollection();
            json.Add(new JsonStringValue(KEY_ACT, "bda"));
            json.Add(new JsonStringValue(KEY_UUID, ApplicationKey));
            json.Add(new JsonNumericValue("dev", devFamily));

            json.Add(new JsonStringValue("serNum", GetSerialNumberToSend(serialNumber)));

            var response = JsonRequestFirmware(json);
            if (response == null)
            {
                throw new FirmwareUpdateException("GetBdaFromSerialNumber empty response");
            }

            // the response array all the MAC addresses associated with the serial number for the device specified (by devFamily)
            // loop through all items in the BDA array, return the first one that's valid, otherwise we get nothing.
            foreach (JsonObject item in (JsonArrayCollection)response["bda"])
            {
                var bda = BrinedexBDA.Parse(((JsonStringValue)item).Value);
                if (bda.IsValidLength)
                {
                    return bda;
                }
            }

            return default(BrinedexBDA);
        }

        public ChangeInfo[] GetChangeLog(int devFamily, double currentVersion, double newVersion, FirmwareType firmwareType)
        {
            return this.GetChangeLog(devFamily, currentVersion, newVersion, firmwareType, this.Permissions);
        }

        internal ChangeInfo[] GetChangeLog(int devFamily, double currentVersion, double newVersion, FirmwareType firmwareType, int visibility)
        {
            JsonObjectCollection json = new JsonObjectCollection();
            json.Add(new JsonStringValue(KEY_ACT, "delta"));
            json.Add(new JsonStringValue(KEY_UUID, ApplicationKey));

            json.Add(new JsonNumericValue("dev", devFamily));
            json.Add(new JsonNumericValue("vers", currentVersion));
            json.Add(new JsonNumericValue("vnew", newVersion));

            // Visibility is sent only when it is 0 or greater. Internal callers can pass an
            // explicit level to see more than the public default allows.
            if (visibility >= 0)
            {
                json.Add(new JsonNumericValue("vis", visibility));
            }

            json.Add(new JsonNumericValue("type", (int)firmwareType));

            JsonArrayCollection changes = (JsonArrayCollection)JsonRequestFirmware(json)["changes"];

            List<ChangeInfo> listChanges = new List<ChangeInfo>();
            foreach (var change in changes)
            {
                var changeInfo = new ChangeInfo((JsonObjectCollection)change, firmwareType);
                listChanges.Add(changeInfo);
            }
            return listChanges.ToArray();
        }

        public VersionInfo[] GetAllVersionNumbersForDevice(int devFamily)
        {
            return this.GetAllVersionNumbersForDevice(devFamily, this.Permissions);
        }

        internal VersionInfo[] GetAllVersionNumbersForDevice(int devFamily, int visibility)
        {
            JsonObjectCollection json = new JsonObjectCollection();
            json.Add(new JsonStringValue(KEY_ACT, "vers"));
            json.Add(new JsonStringValue(KEY_UUID, ApplicationKey));
            json.Add(new JsonNumericValue("dev", devFamily));
            if (visibility >= 0)
            {
                json.Add(new JsonNumericValue("vis", visibility));
            }
            // Type 999 asks for versions across all firmware types, not the type-specific query
            // used elsewhere.
            json.Add(new JsonNumericValue("type", 999));

            var response = JsonRequestFirmware(json);
            if (response == null)
            {
                throw new FirmwareUpdateException("GetAllVersionNumbersForDevice empty response");
            }
            var response_vers = response["vers"] as JsonArrayCollection;
            var versionList = dravivioJsonConvertor.ParseList<VersionInfo>(response_vers, v => new VersionInfo(v));
            // A missing "vers" array is reported with the full response included, to help
            // diagnosis.
            if (versionList == null)
            {
                throw new FirmwareUpdateException(string.Format("GetAllVersionNumbersForDevice missing vers in response: {0}", response));
            }

            return versionList.ToArray();
        }

        public double GetLatestVersionNumber(int devFamily, FirmwareType firmwareType)
        {
            return this.GetLatestVersionNumber(devFamily, 0, firmwareType, this.Permissions);
        }

        internal double GetLatestVersionNumber(int devFamily, double currentVersion, FirmwareType firmwareType, int visibility)
        {
            JsonObjectCollection json = new JsonObjectCollection();
            json.Add(new JsonStringValue(KEY_ACT, "vers"));
            json.Add(new JsonStringValue(KEY_UUID, ApplicationKey));
            json.Add(new JsonNumericValue("dev", devFamily));
            json.Add(new JsonNumericValue("vers", currentVersion));
            if (visibility >= 0)
            {
                json.Add(new JsonNumericValue("vis", visibility));
            }
            json.Add(new JsonNumericValue("type", (int)firmwareType));

            // Returns 0 when the server gives no version, so 0 means "none available".
            return JsonRequestFirmware(json).GetDouble("vers", 0);
        }

        public IntelHexData GetFirmwareImage(int devFamily, VersionInfo uversion)
        {
            JsonObjectCollection json = new JsonObjectCollection();
            json.Add(new JsonStringValue(KEY_ACT, "img"));
            json.Add(new JsonStringValue(KEY_UUID, ApplicationKey));

            json.Add(new JsonNumericValue("dev", devFamily));
            json.Add(new JsonNumericValue("vers", uversion.Version));

            json.Add(new JsonNumericValue("type", (int)uversion.FirmwareType));
            json.Add(new JsonNumericValue("postLog", 0));

            var response = JsonRequestFirmware(json);

            string strName = response.GetString("filename", null);
            string strData = response.GetString("image", null);
            if (string.IsNullOrEmpty(strName) || string.IsNullOrEmpty(strData))
            {
                throw new FirmwareUpdateException(string.Format("GetFirmwareImage response error: {0}", response));
            }

            // Both the name and the data are lowercased. Hex text is not case-sensitive, and the
            // extension checks in GetImageFromData compare against lowercase.
            return GetImageFromData(strName.ToLower(), strData.ToLower(), uversion.Version);
        }

        public void LogUpdateResult(string serialNumber, int devFamily, VersionInfo uversion, BrinedexBDA bda, LogUpdateStatus status)
        {
            // A null serial number becomes empty, because GetSerialNumberToSend calls Contains on
            // it.
            serialNumber = serialNumber ?? "";
            JsonObjectCollection json = new JsonObjectCollection();
            json.Add(new JsonStringValue(KEY_ACT, "update"));
            json.Add(new JsonStringValue(KEY_UUID, ApplicationKey));

            json.Add(new JsonNumericValue("dev", devFamily));
            json.Add(new JsonNumericValue("type", (int)uversion.FirmwareType));

            json.Add(new JsonStringValue("bda", bda.ToString()));
            json.Add(new JsonStringValue("serNum", GetSerialNumberToSend(serialNumber)));

            // CurrentVersion has to be set on the VersionInfo by the caller. Otherwise 0 is logged
            // as the "from" version.
            json.Add(new JsonNumericValue("vers", uversion.CurrentVersion));
            json.Add(new JsonNumericValue("vnew", uversion.Version));
            json.Add(new JsonNumericValue("status", (int)status));

            JsonRequestFirmware(json);
        }

        /// <summary>
        /// Loads a manually chosen local file. It returns null, rather than throwing, for a missing
        /// file or any parse error. The file is read both as text and as bytes so that any
        /// supported format can be handled.
        /// </summary>
        public IntelHexData GetFirmwareImageFromFile(FileInfo file)
        {
            try
            {
                if (file == null || !file.Exists)
                {
                    return null;
                }

                return GetImageFromData(file.Name.ToLower(), File.ReadAllText(file.FullName), 0, File.ReadAllBytes(file.FullName));
            }
            catch (Exception e)
            {
                log.Error("Loading manual FW file failed", e);
                return null;
            }
        }

        /// <summary>
        /// Picks the parser from the file extension. Returns null when the extension is not
        /// recognized, or when the first line does not match a nonzero targetVersion.
        /// </summary>
        IntelHexData GetImageFromData(string strName, string imageData, double targetVersion, byte[] binaryData = null)
        {
            String[] lines = null;
            String hex = null;
            IntelHexData data = null;

            if (!String.IsNullOrEmpty(strName))
            {
                // Images downloaded from the server never carry binaryData, so a ".bin" name from
                // the server produces a block with no data.
                if (strName.EndsWith(".bin"))
                {
                    //Binary image Store in Brinedex Zip container
                    IntelHexBlock block = new IntelHexBlock(0);
                    block.AddData(binaryData);
                    data = new IntelHexData(block);
                }
                else
                {
                    // json string used for .a43 and .txt and .hex
                    hex = imageData;
                    if (hex != null)
                    {
                        // The split is on Environment.NewLine ("\r\n" on Windows), so files using
                        // bare '\n' end up as a single line.
                        lines = hex.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    }
                }
            }

            if (lines != null)
            {
                hex = lines[0];

                // The first line is read as a version number only when targetVersion is not 0.
                // With 0, which is the local-file case, the version check is skipped altogether.
                if (targetVersion == 0 || Double.Parse(hex, CultureInfo.InvariantCulture) == targetVersion)
                {
                    if (strName.EndsWith(".a43"))
                    {
                        data = new IntelHexData(lines.Skip(1).ToArray());
                        // Names such as "x.zip.a43" are marked as coming from a zip container.
                        data.ZipFile = strName.Contains(".zip");
                    }
                    else if (strName.EndsWith(".txt"))
                    {
                        // first line is version
                        if (targetVersion > 0)
                        {
                            data = new TIHexData(lines.Skip(1).ToArray());
                        }
                        else
                        {
                            data = new TIHexData(lines);
                        }
                    }
                    else if (strName.EndsWith(".hex"))
                    {
                        // Plain .hex files have no version line, so every line is parsed.
                        data = new IntelHexData(lines);
                    }
                    else if (strName.EndsWith(".zip"))
                    {
                        //Binary image Store in Brinedex Zip container
                        IntelHexBlock block = new IntelHexBlock(0);
                        block.AddData(binaryData);
                        data = new IntelHexData(block);
                        data.ZipFile = true;
                    }
                }
            }

            if (data != null)
            {
                data.Name = strName;
            }
            return data;
        }

        static string GetSerialNumberToSend(string serialNumber)
        {
            // Keeps only the part before the first space. For example, "ABC123 svc" is sent as
            // "ABC123".
            string strReturn = serialNumber;
            // fw server doesn't want to see serial numbers with spaces; serviceserialnumber has a unique suffix, so unsure why this was required but there it is.
            if (strReturn.Contains(" "))
            {
                strReturn = serialNumber.Split(new char[] { ' ' }, 2)[0];
            }

            return strReturn;
        }
    }
}
