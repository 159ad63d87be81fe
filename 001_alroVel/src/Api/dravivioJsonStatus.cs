using System.Net.Json;

namespace alroVel.JsonStatus
{
    /// <summary>
    /// The reply envelope of the API: {"code": 0, "message": "...", "data": ...}. Code 0 is success;
    /// any other code is the API's error code, and a reply without an envelope takes the HTTP status.
    /// </summary>
    public class dravivioJsonStatus
    {
        public int Code { get; private set; }
        public string Message { get; private set; }
        public JsonObject Data { get; private set; }

        public bool IsOk { get { return Code == 0; } }

        public static dravivioJsonStatus Read(int httpStatus, string body)
        {
            var status = new dravivioJsonStatus();
            JsonObjectCollection json = null;
            try
            {
                if (!string.IsNullOrWhiteSpace(body))
                    json = new JsonTextParser().Parse(body) as JsonObjectCollection;
            }
            catch (System.Exception)
            {
                json = null;
            }
            if (json == null || json["code"] == null)
            {
                status.Code = httpStatus >= 200 && httpStatus < 300 ? -1 : httpStatus;
                status.Message = json == null ? "invalid reply (HTTP " + httpStatus + ")" : "reply without status";
                return status;
            }
            status.Code = System.Convert.ToInt32(json["code"].GetValue() ?? 0);
            if (status.Code == 0 && (httpStatus < 200 || httpStatus >= 300))
                status.Code = httpStatus;
            status.Message = json["message"]?.GetValue()?.ToString();
            status.Data = json["data"] ?? new JsonNullValue("data");
            return status;
        }
    }
}
