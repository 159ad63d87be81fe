namespace alroVel
{
    /// <summary>
    /// An error as the API or the backend reports it: a code (0 when none) and its message.
    /// </summary>
    public class dravivioError
    {
        public int Code { get; set; }
        public string Message { get; set; }

        // for the XML files that keep an activity's error
        public dravivioError() { }

        public dravivioError(string message) : this(0, message) { }

        public dravivioError(int code, string message)
        {
            Code = code;
            Message = message;
        }

        public override string ToString()
        {
            return Code == 0 ? Message : Code + ": " + Message;
        }
    }
}
