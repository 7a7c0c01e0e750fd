/*
 * Builds and parses the two SAML browser artifact formats as base 64 strings. A type 1 artifact is
 * 42 bytes: the type code 0x00 0x01, a 20-byte source ID and a 20-byte assertion handle. A type 2
 * artifact is the type code 0x00 0x02, a 20-byte handle, and then the source location as UTF-8
 * bytes of any length. The static helpers produce parts of the right sizes: CreateSourceId hashes
 * a URL to 20 bytes, and CreateAssertionHandle fills 20 bytes from a new GUID. Each artifact class
 * checks lengths when parts are set or parsed, and lays out the bytes in ToString.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace ComponentSpace.SAML.Profiles
{
	/// <summary>
	/// Class containing information related to the SAML browser artifact profile.
	/// </summary>
	public class BrowserArtifactProfile
	{
		/// <summary>
		/// The length of a source ID.
		/// </summary>
		public const int SourceIdLength = 20;

		/// <summary>
		/// The length of an assertion handle.
		/// </summary>
		public const int AssertionHandleLength = 20;

		/// <summary>
		/// Both artifact layouts begin with this many type code bytes, matching the length of each
		/// typeCode array.
		/// </summary>
		private const int typeCodeLength = 2;

		/// <summary>
		/// Create an assertion handle from a new GUID.
		/// </summary>
		/// <returns>The assertion handle.</returns>
		public static byte[] CreateAssertionHandle()
		{
			byte[] assertionHandle = new byte[AssertionHandleLength];
			byte[] guid = Guid.NewGuid().ToByteArray();

			// A GUID's ToByteArray gives 16 bytes, so Min(20, 16) copies 16, and the Clear call
			// zeroes the last 4 bytes of the 20-byte handle.
			int guidLength = Math.Min(assertionHandle.Length, guid.Length);
			Array.Copy(guid, 0, assertionHandle, 0, guidLength);
			Array.Clear(assertionHandle, guidLength, assertionHandle.Length - guidLength);

			return assertionHandle;
		}

		/// <summary>
		/// Create the source ID from the asserting party identification URL.
		/// </summary>
		/// <param name="identificationUrl">The asserting party identification URL.</param>
		/// <returns>The source ID.</returns>
		public static byte[] CreateSourceId(string identificationUrl)
		{
			// SHA-1 gives a 20-byte hash, which equals SourceIdLength, so the result can be passed
			// straight to ArtifactType1; the same URL always yields the same ID.
			byte[] source = Encoding.UTF8.GetBytes(identificationUrl);
			using (SHA1 algorithm = SHA1.Create())
			{
				return algorithm.ComputeHash(source);
			}
		}

		public BrowserArtifactProfile()
		{
		}

		/// <summary>
		/// Class providing methods for working with artifact type ID 0x0001.
		/// </summary>
		public class ArtifactType1
		{
			/// <summary>
			/// The length of an artifact using type 1 format.
			/// </summary>
			private const int artifactLength = 2 + SourceIdLength + AssertionHandleLength;

			/// <summary>
			/// Static and shared by all instances; it is only read, never written.
			/// </summary>
			static readonly byte[] typeCode = new byte[] {0, 1};

			private byte[] sourceId;
			private byte[] assertionHandle;

			/// <summary>
			/// Determine whether the artifact is of type 1 format.
			/// </summary>
			/// <param name="artifact">The artifact to validate.</param>
			/// <returns>True if valid.</returns>
			public static bool IsValid(string artifact)
			{
				// Text that is not valid base 64 returns false. The length must be exactly 42; for
				// example, a 22-byte value fails here before the type code is checked.
				byte[] artifactBytes;

				try
				{
					artifactBytes = Convert.FromBase64String(artifact);
				}
				catch (FormatException)
				{
					return false;
				}

				if (artifactBytes.Length != artifactLength)
					return false;

				for (int i = 0; i < typeCode.Length; i++)
				{
					if (artifactBytes[i] != typeCode[i])
						return false;
				}

				return true;
			}

			public ArtifactType1()
			{
			}

			/// <summary>
			/// Create an artifact from the supplied source ID and assertion handle.
			/// </summary>
			/// <param name="sourceId">The source ID.</param>
			/// <param name="assertionHandle">The assertion handle.</param>
			public ArtifactType1(byte[] sourceId, byte[] assertionHandle)
			{
				// The arrays are checked for length only and are stored by reference, so later
				// changes to the caller's arrays appear in the artifact; a null array throws
				// NullReferenceException on the Length access.
				if (sourceId.Length != SourceIdLength)
					throw new SAMLSerializationException("The source identifier length is invalid.");

				if (assertionHandle.Length != AssertionHandleLength)
					throw new SAMLSerializationException("The assertion handle length is invalid.");

				this.sourceId = sourceId;
				this.assertionHandle = assertionHandle;
			}

			/// <summary>
			/// Create from an artifact encoded to base 64.
			/// </summary>
			/// <param name="artifact">The base 64 encoded artifact.</param>
			public ArtifactType1(string artifact)
			{
				// Same checks as IsValid, but each failure throws SAMLSerializationException with
				// the reason instead of returning false.
				byte[] artifactBytes = Convert.FromBase64String(artifact);

				if (artifactBytes.Length != artifactLength)
					throw new SAMLSerializationException("The artifact length is invalid.");

				for (int i = 0; i < typeCode.Length; i++)
				{
					if (artifactBytes[i] != typeCode[i])
						throw new SAMLSerializationException("The artifact type code is invalid.");
				}

				// The source ID occupies bytes 2 to 21 and the handle bytes 22 to 41; the handle
				// offset is computed as 42 minus 20.
				sourceId = new byte[SourceIdLength];
				Array.Copy(artifactBytes, typeCodeLength, sourceId, 0, SourceIdLength);
				assertionHandle = new byte[AssertionHandleLength];
				Array.Copy(artifactBytes, artifactLength - AssertionHandleLength, assertionHandle, 0, AssertionHandleLength);
			}

			/// <summary>
			/// The the source ID.
			/// </summary>
			public byte[] SourceId
			{
				get { return sourceId; }
				set
				{
					if (value.Length != SourceIdLength)
						throw new SAMLSerializationException("The source identifier length is invalid.");

					sourceId = value;
				}
			}

			/// <summary>
			/// Get the assertion handle.
			/// </summary>
			public byte[] AssertionHandle
			{
				get { return assertionHandle; }
				set
				{
					if (value.Length != AssertionHandleLength)
						throw new SAMLSerializationException("The assertion handle length is invalid.");

					assertionHandle = value;
				}
			}

			/// <summary>
			/// Get a string representation of the artifact encoded to base 64.
			/// </summary>
			/// <returns>The string representation of the artifact.</returns>
			public override string ToString()
			{
				// A part never set is written as 20 zero bytes, so an artifact made with the
				// parameterless constructor still encodes to a valid-length string of 56 base 64
				// characters.
				byte[] artifactBytes = new byte[artifactLength];
				Array.Copy(typeCode, 0, artifactBytes, 0, typeCodeLength);
				                        
				if (sourceId != null)
					Array.Copy(sourceId, 0, artifactBytes, typeCodeLength, SourceIdLength);
				else
					Array.Clear(artifactBytes, typeCodeLength, SourceIdLength);

				if (assertionHandle != null)
					Array.Copy(assertionHandle, 0, artifactBytes, artifactLength - AssertionHandleLength, AssertionHandleLength);
				else
					Array.Clear(artifactBytes, artifactLength - AssertionHandleLength, AssertionHandleLength);

				return Convert.ToBase64String(artifactBytes);
			}
		}

		/// <summary>
		/// Class providing methods for working with artifact type ID 0x0002.
		/// </summary>
		public class ArtifactType2
		{
			/// <summary>
			/// The minimum length of an artifact using type 2 format.
			/// </summary>
			private const int minimumArtifactLength = 2 + AssertionHandleLength;

			static readonly byte[] typeCode = new byte[] { 0, 2 };

			private byte[] assertionHandle;
			private string sourceLocation;

			/// <summary>
			/// Determine whether the artifact is of type 2 format.
			/// </summary>
			/// <param name="artifact">The artifact to validate.</param>
			/// <returns>True if valid.</returns>
			public static bool IsValid(string artifact)
			{
				// Only a lower bound of 22 bytes is enforced, since the source location may be any
				// length, including zero.
				byte[] artifactBytes;

				try
				{
					artifactBytes = Convert.FromBase64String(artifact);
				}
				catch (FormatException)
				{
					return false;
				}

				if (artifactBytes.Length < minimumArtifactLength)
					return false;

				for (int i = 0; i < typeCode.Length; i++)
				{
					if (artifactBytes[i] != typeCode[i])
						return false;
				}

				return true;
			}

			public ArtifactType2()
			{
			}

			/// <summary>
			/// Create an artifact from the supplied assertion handle and source system location.
			/// </summary>
			/// <param name="assertionHandle">The assertion handle.</param>
			/// <param name="sourceLocation">The source identifier.</param>
			public ArtifactType2(byte[] assertionHandle, string sourceLocation)
			{
				// The source location is not checked and may be null; the handle array is stored
				// by reference, like ArtifactType1's parts.
				if (assertionHandle.Length != AssertionHandleLength)
					throw new SAMLSerializationException("The assertion handle length is invalid.");

				this.assertionHandle = assertionHandle;
				this.sourceLocation = sourceLocation;
			}

			/// <summary>
			/// Create from an artifact encoded to base 64.
			/// </summary>
			/// <param name="artifact">The base 64 encoded artifact.</param>
			public ArtifactType2(string artifact)
			{
				byte[] encodedArtifact = Convert.FromBase64String(artifact);

				if (encodedArtifact.Length < minimumArtifactLength)
					throw new SAMLSerializationException("The artifact length is invalid.");

				for (int i = 0; i < typeCode.Length; i++)
				{
					if (encodedArtifact[i] != typeCode[i])
						throw new SAMLSerializationException("The artifact type code is invalid.");
				}

				assertionHandle = new byte[AssertionHandleLength];
				// The handle is copied from offset 2, the length of the type code.
				Array.Copy(encodedArtifact, 2, assertionHandle, 0, AssertionHandleLength);
				// Every byte after the first 22 is decoded as UTF-8; an artifact of exactly 22
				// bytes yields an empty string rather than null.
				sourceLocation = Encoding.UTF8.GetString(encodedArtifact, minimumArtifactLength, encodedArtifact.Length - minimumArtifactLength);
			}

			/// <summary>
			/// Get the assertion handle.
			/// </summary>
			public byte[] AssertionHandle
			{
				get { return assertionHandle; }
				set
				{
					if (value.Length != AssertionHandleLength)
						throw new SAMLSerializationException("The assertion handle length is invalid.");

					assertionHandle = value;
				}
			}

			/// <summary>
			/// Get or sets the source location.
			/// </summary>
			public string SourceLocation
			{
				get { return sourceLocation; }
				set { sourceLocation = value; }
			}

			/// <summary>
			/// Get a string representation of the artifact encoded to base 64.
			/// </summary>
			/// <returns>The string representation of the artifact.</returns>
			public override string ToString()
			{
				// The length grows with the UTF-8 size of the location: a 10-byte location gives
				// 22 + 10 = 32 bytes, and a null location gives just 22, so parsing it back yields
				// an empty string.
				int artifactLength = minimumArtifactLength;
				byte[]sourceLocationBytes = null;

				if (sourceLocation != null)
				{
					sourceLocationBytes = Encoding.UTF8.GetBytes(sourceLocation);
					artifactLength += sourceLocationBytes.Length;
				}

				byte[] artifactBytes = new byte[artifactLength];

				Array.Copy(typeCode, 0, artifactBytes, 0, typeCodeLength);

				if (assertionHandle != null)
					Array.Copy(assertionHandle, 0, artifactBytes, typeCodeLength, AssertionHandleLength);
				else
					Array.Clear(artifactBytes, typeCodeLength, AssertionHandleLength);

				// The location bytes fill the tail, starting at artifactLength minus their length,
				// which is offset 22.
				if (sourceLocationBytes != null)
					Array.Copy(sourceLocationBytes, 0, artifactBytes, artifactLength - sourceLocationBytes.Length, sourceLocationBytes.Length);

				return Convert.ToBase64String(artifactBytes);
			}
		}
	}
}
