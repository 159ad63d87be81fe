namespace alroVel.Message
{
    public enum alroVelMessageLevel
    {
        Info,
        Warn,
        Error
    }

    /// <summary>
    /// A notice for the user published through dravivioApplicationBackend.PublishMessage, with an
    /// optional link to help.
    /// </summary>
    public class alroVelMessage
    {
        public alroVelMessage(alroVelMessageLevel level, string text, string link = null)
        {
            Level = level;
            Text = text;
            Link = link;
        }

        public alroVelMessageLevel Level { get; private set; }

        public string Text { get; private set; }

        public string Link { get; private set; }

        public static alroVelMessage CreateWithLink(alroVelMessageLevel level, string text, string link)
        {
            return new alroVelMessage(level, text, link);
        }
    }
}
