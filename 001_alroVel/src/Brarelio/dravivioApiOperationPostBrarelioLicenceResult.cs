/*
 * Holds the server's answer to a licence registration; IsSuccess is true only when Code equals
 * "success", so a null Code counts as failure.
 */
namespace alroVel.Brarelio
{
    public class dravivioApiOperationPostBrarelioLicenceResult
    {
        public const string SUCCESS = "success";
        public const string KEY_INVALID = "keyInvalid";
        public const string KEY_USED = "keyUsed";
        public string Code { get; set; }
        public string Message { get; set; }
        public bool IsSuccess => Code == SUCCESS;
    }
}
