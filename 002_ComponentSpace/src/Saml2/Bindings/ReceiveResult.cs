namespace ComponentSpace.Saml2.Bindings
{
    /// <summary>
    /// A receive result.
    /// </summary>
    public class ReceiveResult
    {
        /// <summary>
        /// The binding.
        /// </summary>
        public string Binding { get; set; }

        /// <summary>
        /// The artifact for the artifact binding.
        /// </summary>
        public string Artifact { get; set; }

        /// <summary>
        /// The received SAML message.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// The RelayState for the SAML message.
        /// </summary>
        public string RelayState { get; set; }

        /// <summary>
        /// The SAML message signature.
        /// </summary>
        public bool IsSigned { get; set; }

        /// <summary>
        /// The optional signature algorithm.
        /// </summary>
        public string SignatureAlgorithm { get; set; }

        /// <summary>
        /// The optional signature.
        /// </summary>
        public string Signature { get; set; }
    }
}
