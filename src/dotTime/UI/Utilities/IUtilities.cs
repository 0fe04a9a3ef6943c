namespace dotTime.UI.Utilities
{
    /// <summary>
    /// A page that takes a file argument from the command line.
    /// </summary>
    public interface IUtilities
    {
        string Parameters { set; }
    }
}
