namespace alroVel.IO
{
    /// <summary>
    /// Stored object whose file carries a check hash of its content; dravivioFileLoader sets it on
    /// save and refuses a file whose content does not match it.
    /// </summary>
    public interface dravivioISaveCheck
    {
        string CheckHash { get; set; }
    }
}
