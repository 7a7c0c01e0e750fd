/*
 * Builds, checks and serialises 44-byte artifacts. The first four bytes are the two-byte type code
 * 0x00 0x04 followed by two bytes of endpoint index, both passed through the base class; a 20-byte
 * source ID sits at offset 4 and a 20-byte message handle at offset 24. A sender derives the
 * source ID from a URL with CreateSourceId, draws a fresh handle with CreateMessageHandle,
 * constructs the artifact and sends its ToString base64 text. A receiver passes that text to the
 * string constructor, which decodes it and copies the two fields back out; 44 bytes always encode
 * to 60 base64 characters.
 */
using ComponentSpace.SAML2.Exceptions;
using System;
using System.Security.Cryptography;
using System.Text;

namespace ComponentSpace.SAML2.Bindings
{
    /// <summary>
    /// Encapsulates a SAML 2.0 type 4 artifact, using a URL as the source ID.
    /// </summary>
    /// <remarks>
    /// The source ID is a SHA-1 hash of a URL.<br/>
    /// The message handle consists of randomly chosen bytes.
    /// </remarks>
    public class HTTPArtifactType4 : HTTPArtifact
    {
        #region Constants

        /// <summary>
        /// The source ID length.
        /// </summary>
        public const int SourceIDLength = 20;

        /// <summary>
        /// The message handle length.
        /// </summary>
        public const int MessageHandleLength = 20;

        /// <summary>
        /// The length of an artifact type 4 in bytes.
        /// </summary>
        public const int ArtifactType4Length = 44;
        #endregion

        #region Methods

        /// <summary>
        /// Create the source ID as a SHA-1 hash of an identification URL.
        /// </summary>
        /// <param name="identificationURL">The identification URL.</param>
        /// <returns>The source ID.</returns>
        public static byte[] CreateSourceId(string identificationURL)
        {
            // Using the UTF-8 bytes of the URL means the same URL text always gives the same
            // source ID. A null URL throws ArgumentNullException here.
            byte[] identificationURLBytes = Encoding.UTF8.GetBytes(identificationURL);

            // SHA-1 yields exactly 20 bytes, which matches SourceIDLength, so the result passes
            // the SourceID setter's check.
            using (SHA1 sha1 = SHA1.Create())
            {
                return sha1.ComputeHash(identificationURLBytes);
            }
        }

        /// <summary>
        /// Create a message handle consisting of randomly chosen bytes.
        /// </summary>
        /// <returns>The message handle.</returns>
        public static byte[] CreateMessageHandle()
        {
            // The source ID is fixed for each URL, so these random bytes are what make one
            // artifact, and therefore one cache key, differ from the next.
            byte[] messageHandle = new byte[MessageHandleLength];

            using (RandomNumberGenerator randomNumberGenerator = RandomNumberGenerator.Create())
            {
                // The handle is filled from a cryptographic generator, so one handle gives no way
                // to predict another.
                randomNumberGenerator.GetBytes(messageHandle);
            }

            return messageHandle;
        }

        /// <summary>
        /// Determine if an artifact is a valid type 4 artifact.
        /// </summary>
        /// <param name="artifact">The artifact.</param>
        /// <returns>Is the artifact valid?</returns>
        public static bool IsValid(string artifact)
        {            
            // Applies the same acceptance rule as the string constructor, but returns false
            // instead of throwing for the length and type checks. Text that is not base64 also
            // returns false.
            byte[] artifactBytes;

            try
            {
                artifactBytes = Convert.FromBase64String(artifact);
            }
            catch (FormatException)
            {
                return false;
            }

            // Longer arrays pass, and bytes after the 44th are ignored. For example, 43 decoded
            // bytes return false, while 44 or 45 go on to the type check.
            if (artifactBytes.Length < ArtifactType4Length)
            {
                return false;
            }

            // Check the type code.
            for (int i = 0; i < typeCode.Length; i++)
            {
                // Only the two type-code bytes are compared; the endpoint index, source ID and
                // handle are not inspected.
                if (artifactBytes[i] != typeCode[i])
                {
                    return false;
                }
            }

            return true;
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the HTTPArtifactType4 class.
        /// </summary>
        public HTTPArtifactType4()
        {
        }

        /// <summary>
        /// Initializes a new instance of the HTTPArtifactType4 class.
        /// </summary>
        /// <param name="sourceID">The source ID.</param>
        /// <param name="messageHandle">The message handle.</param>
        public HTTPArtifactType4(byte[] sourceID, byte[] messageHandle)
            : base(typeCode)
        {
            // Both values go through the setters, so an array of any length other than 20 throws
            // SAMLBindingException, and a null array throws on the Length read.
            SourceID = sourceID;
            MessageHandle = messageHandle;
        }

        /// <summary>
        /// Initializes a new instance of the HTTPArtifactType4 class.
        /// </summary>
        /// <param name="endpointIndex">The Endpoint Inedx.</param>
        /// <param name="sourceID">The source ID.</param>
        /// <param name="messageHandle">The message handle.</param>
        public HTTPArtifactType4(byte[] endpointIndex, byte[] sourceID, byte[] messageHandle)
            : base(typeCode, endpointIndex)
        {
            SourceID = sourceID;
            MessageHandle = messageHandle;
        }

        /// <summary>
        /// Initializes a new instance of the HTTPArtifactType4 class.
        /// </summary>
        /// <param name="artifact">The artifact to be parsed.</param>
        /// <exception cref="ComponentSpace.SAML2.Exceptions.SAMLException">Thrown if an error occurs.</exception>
        public HTTPArtifactType4(string artifact)
        {
            // Parses base64 text produced by ToString. The checks run before any copying, so the
            // fixed-offset copies below never run past the array.
            try
            {
                // Convert the base 64 encoded string to a byte array.
                byte[] bytes = Convert.FromBase64String(artifact);

                if (bytes.Length < ArtifactType4Length)
                {
                    throw new SAMLBindingException("The type 4 artifact is too short.");
                }

                // Check the type code.
                for (int i = 0; i < typeCode.Length; i++)
                {
                    if (bytes[i] != typeCode[i])
                    {
                        throw new SAMLBindingException("The artifact type code is invalid.");
                    }
                }

                // The whole decoded array is handed to the base class's FromArray; the two fields
                // of this type are then copied out directly.
                FromArray(bytes);

                // The fields are set directly rather than through the setters, since their lengths
                // are right by construction. Bytes 4 to 23 become the source ID.
                sourceID = new byte[SourceIDLength];
                Array.Copy(bytes, 4, sourceID, 0, SourceIDLength);

                messageHandle = new byte[MessageHandleLength];
                // Bytes 24 to 43 become the handle, and anything after byte 43 is dropped, so
                // ToString of a longer input gives a shorter string than the one parsed.
                Array.Copy(bytes, 24, messageHandle, 0, MessageHandleLength);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                // Catches non-base64 text, which raises FormatException, and any non-SAML failure
                // from FromArray.
                throw new SAMLBindingException("The type 4 artifact is invalid.", exception);
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the source ID.
        /// </summary>
        public byte[] SourceID
        {
            get
            {
                return sourceID;
            }

            set
            {
                // Enforces the 20-byte layout. The caller's array itself is kept, so later changes
                // to that array change the artifact.
                if (value.Length != SourceIDLength)
                {
                    throw new SAMLBindingException("The source ID length is invalid.");
                }

                sourceID = value;
            }
        }

        /// <summary>
        /// Gets or sets the message handle.
        /// </summary>
        public byte[] MessageHandle
        {
            get
            {
                return messageHandle;
            }

            set
            {
                // Same 20-byte rule as SourceID; ToString copies exactly MessageHandleLength bytes
                // from this field.
                if (value.Length != MessageHandleLength)
                {
                    throw new SAMLBindingException("The message handle length is invalid.");
                }

                messageHandle = value;
            }
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // The array is always 44 bytes whichever fields are set, so the output is always 60
            // base64 characters.
            byte[] bytes = new byte[ArtifactType4Length];

            // Type code and endpoint index.
            Array.Copy(ToArray(), bytes, 4);

            // With the parameterless constructor both fields are null, and their 20-byte slots
            // keep the new array's zero values.
            if (sourceID != null)
            {
                Array.Copy(sourceID, 0, bytes, 4, SourceIDLength);
            }

            if (messageHandle != null)
            {
                Array.Copy(messageHandle, 0, bytes, 24, MessageHandleLength);
            }

            // Convert the bytes to base64.
            return Convert.ToBase64String(bytes);
        }
        #endregion

        #region Fields

        /// <summary>
        /// This one array is shared by the constructors, IsValid and the parser, so creation and
        /// checking agree on the two leading bytes.
        /// </summary>
        private static readonly byte[] typeCode = { 0x00, 0x04 };

        private byte[] sourceID;
        private byte[] messageHandle;
        #endregion
    }
}
