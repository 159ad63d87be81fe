// Stand-in of the firmware service (another service than the API, not the maker's): one POST path whose JSON
// body's "act" picks the call; the answers are plain JSON objects, without the API's envelope.
using System;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace CloudServer
{
    public partial class CloudServer
    {
        /// <summary>
        /// register: a new key ("uuid"), kept in table firmwarekeys; the other calls need a registered key.
        /// vers: the latest version of a device family ("dev") and image type; img: that version's file name
        /// and image text (its lines, the first being the version, joined by CRLF); update: the update's
        /// outcome, kept in table firmwareupdates. Images are seeded from data/firmware.json.
        /// </summary>
        private void AreaFirmware()
        {
            Route("POST", "/firmware", r =>
            {
                var q = JObject.Parse(r.Body);
                var reply = new JObject();
                if ((string)q["act"] == "register")
                {
                    reply["uuid"] = Guid.NewGuid().ToString("N");
                    State.Table("firmwarekeys").Add(new JObject { ["uuid"] = reply["uuid"], ["email"] = q["email"], ["app"] = q["app"], ["vers"] = q["vers"] });
                }
                else if (State.Find("firmwarekeys", "uuid", (string)q["uuid"] ?? "") == null)
                    throw new ApiError(4001, "unknown uuid", 401);
                else if ((string)q["act"] == "update")
                    State.Table("firmwareupdates").Add(q);
                else
                {
                    var images = State.Table("firmware").OfType<JObject>().Where(f => (int)f["dev"] == (int)q["dev"] && (int)f["type"] == (int)q["type"]).ToArray();
                    if ((string)q["act"] == "vers" && images.Length > 0)
                        reply["vers"] = images.Max(f => (double)f["vers"]);
                    var image = images.FirstOrDefault(f => (double)f["vers"] == (double?)q["vers"]);
                    if ((string)q["act"] == "img" && image != null)
                    {
                        reply["filename"] = image["filename"];
                        reply["image"] = string.Join("\r\n", image["image"].Values<string>());
                    }
                }
                return new CloudFile(Encoding.UTF8.GetBytes(reply.ToString()), "application/json");
            }, false);
        }
    }
}
