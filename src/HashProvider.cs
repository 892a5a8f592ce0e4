/// <summary>
/// Supplies SHA-256 hashing: CreateHasher returns a new private Sha256Hasher, whose Transform
/// returns the 32-byte SHA-256 digest of the given bytes.
/// </summary>
internal class HashProvider {
    public static IByteTransform CreateHasher() {

        return new HashProvider.Sha256Hasher();
    }

    public HashProvider() {}
    private class Sha256Hasher : IByteTransform {
        public byte[] Transform(byte[] data) {
            return sha256.ComputeHash(data);
        }
        
        /// <summary>
        /// Each hasher holds its own SHA256Managed instance, so hashers from separate CreateHasher
        /// calls share no state.
        /// </summary>
        private System.Security.Cryptography.SHA256Managed sha256 = new System.Security.Cryptography.SHA256Managed();
        public Sha256Hasher() {}
    }
}
