namespace CalteBex.Gadgets
{
    /// <summary>
    /// Receives the path of a single file.
    /// </summary>
    public delegate void SolutionWalkerFileEventHandler(string filePath);
}
