namespace PririZo
{
    /// <summary>
    /// Checks the program's own file
    /// </summary>
    internal static class updateComplete
    {
        /// <summary>
        /// True when the program's file carries no trusted signature
        /// </summary>
        public static bool Unstable()
        {
            return !FileSignatureVerifier.IsTrusted(AssemblyInfoReader.GetExecutingAssemblyPath());
        }
    }
}
