using System;
using System.Security.Cryptography;
using System.Text;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Bindings.Artifact
{
    /// <summary>
    /// Class to encapsulate the HTTP artifact type 4.
    /// </summary>
    /// <remarks>
    /// To comply with best practice and security guidelines the source ID is the SHA-1 of a unique content referencing string.
    /// The string could be the identity provider entity ID or the metadata URL.
    /// </remarks>
    public class HttpArtifactType4 : HttpArtifact
    {
        /// <summary>
        /// Create the source ID. The source ID is a 20-byte array.
        /// </summary>
        /// <param name="identificationUrl">The identification URL. The source ID is the SHA-1 hash of the URL.</param>
        /// <returns/>
        public static byte[] CreateSourceId(string identificationUrl)
        {
            var bytes = Encoding.UTF8.GetBytes(identificationUrl);

            using var sha1 = SHA1.Create();

            return sha1.ComputeHash(bytes);
        }

        /// <summary>
        /// Create the message handle. The message handle is a 20-byte array.
        /// </summary>
        /// <returns/>
        public static byte[] CreateMessageHandle()
        {
            return RandomNumber.GenerateRandomBytes(MessageHandleLength);
        }

        /// <summary>
        /// The source ID.
        /// </summary>
        public byte[] SourceID { get; set; }

        /// <summary>
        /// The message handle.
        /// </summary>
        public byte[] MessageHandle { get; set; }

        /// <summary>
        /// Determines whether an artifact is a type 4 artifact.
        /// </summary>
        /// <param name="artifact">The artifact.</param>
        /// <returns>
        ///     <c>true</c> if the artifact is a type 4 artifact; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsValid(string artifact)
        {
            byte[] bytes;

            try
            {
                bytes = Convert.FromBase64String(artifact);
            }
            catch (FormatException)
            {
                return false;
            }

            if (bytes.Length < ArtifactType4Length)
            {
                return false;
            }

            for (int i = 0; i < typeCode.Length; i++)
            {
                if (bytes[i] != typeCode[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpArtifactType4"/> class.
        /// </summary>
        public HttpArtifactType4()
        {
            TypeCode = typeCode;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpArtifactType4"/> class.
        /// </summary>
        /// <param name="artifact">The base-64 encoded artifact.</param>
        public HttpArtifactType4(string artifact)
        {
            try
            {
                var bytes = Convert.FromBase64String(artifact);

                if (bytes.Length < ArtifactType4Length)
                {
                    throw new SamlBindingException("The type 4 artifact is too short.");
                }

                for (int i = 0; i < typeCode.Length; i++)
                {
                    if (bytes[i] != typeCode[i])
                    {
                        throw new SamlBindingException("The artifact type code is invalid.");
                    }
                }

                FromArray(bytes);

                SourceID = new byte[SourceIDLength];
                Array.Copy(bytes, 4, SourceID, 0, SourceIDLength);

                MessageHandle = new byte[MessageHandleLength];
                Array.Copy(bytes, 4 + SourceIDLength, MessageHandle, 0, MessageHandleLength);
            }
            catch (Exception exception)
            {
                throw new SamlBindingException("The type 4 artifact is invalid.", exception);
            }
        }

        /// <summary>
        /// Create a byte array from the HTTP artifact type 4.
        /// </summary>
        /// <returns>The HTTP artifact type 4 byte array.</returns>
        public override byte[] ToArray()
        {
            byte[] bytes = new byte[ArtifactType4Length];

            Array.Copy(base.ToArray(), bytes, 4);

            if (SourceID != null)
            {
                Array.Copy(SourceID, 0, bytes, 4, SourceIDLength);
            }

            if (MessageHandle != null)
            {
                Array.Copy(MessageHandle, 0, bytes, 4 + SourceIDLength, MessageHandleLength);
            }

            return bytes;
        }

        private static readonly byte[] typeCode = { 0, 4 };
        public const int SourceIDLength = 20;
        public const int MessageHandleLength = 20;
        public const int ArtifactType4Length = 4 + SourceIDLength + MessageHandleLength;
    }
}
