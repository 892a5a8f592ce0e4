namespace PririZo
{
    /// <summary>
    /// The hidden names and messages of the start
    /// </summary>
    internal static class ObjectLibrary
    {
        internal static readonly string m_objMetaCipheredServername = Module.DecodeString("", 3);
        internal static readonly string m_objMetaCipheredServerLimit = Module.DecodeString("", 4);
        internal static readonly string m_objMetaCipherMachineName = Module.DecodeString("", 14);
        internal static readonly string m_objMetaCipheredServerName = Module.DecodeString("", 16);
    }
}
