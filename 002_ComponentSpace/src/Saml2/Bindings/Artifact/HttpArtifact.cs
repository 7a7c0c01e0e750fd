using System;
using System.Linq;
using ComponentSpace.Saml2.Exceptions;

namespace ComponentSpace.Saml2.Bindings.Artifact
{
	/// <summary>
	/// A simple representation of an HTTP artifact.
	/// </summary>
	public abstract class HttpArtifact
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		public HttpArtifact()
		{
		}

		/// <summary>
		/// Initializes a new instance using the specified artifact.
		/// </summary>
		/// <param name="artifact">The artifact.</param>
		public HttpArtifact(byte[] artifact)
		{
			FromArray(artifact);
		}

		#endregion

		#region Constants

		/// <summary>
		/// The type code length.
		/// </summary>
		public const int TypeCodeLength = 2;

		/// <summary>
		/// The endpoint index length.
		/// </summary>
		public const int EndpointIndexLength = 2;

		/// <summary>
		/// The minimum artifact length.
		/// </summary>
		public const int ArtifactMinimumLength = TypeCodeLength + EndpointIndexLength;

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the type code.
		/// </summary>
		public byte[] TypeCode {get; set;}

		/// <summary>
		/// Gets or sets the endpoint index.
		/// </summary>
		public byte[] EndpointIndex {get; set;} = new byte[EndpointIndexLength];

		#endregion

		#region Public methods

		/// <summary>
		/// Initializes from the specified artifact.
		/// </summary>
		/// <param name="artifact">The artifact.</param>
		public void FromArray(byte[] artifact)
		{
			if (artifact.Length < ArtifactMinimumLength)
				throw new SamlBindingException("The artifact is too short.");

			TypeCode = new byte[TypeCodeLength];
			EndpointIndex = new byte[EndpointIndexLength];
			Array.Copy(artifact, 0, TypeCode, 0, TypeCodeLength);
			Array.Copy(artifact, 2, EndpointIndex, 0, EndpointIndexLength);
		}

		/// <summary>
		/// Gets the artifact as an array of bytes.
		/// </summary>
		/// <returns>The array of bytes.</returns>
		public virtual byte[] ToArray()
		{
			byte[] artifact = new byte[ArtifactMinimumLength];

			if (TypeCode != null)
				Array.Copy(TypeCode, artifact, 2);

			if (EndpointIndex != null)
				Array.Copy(EndpointIndex, 0, artifact, 2, 2);

			return artifact;
		}

		/// <summary>
		/// Returns the BASE64-encoded artifact.
		/// </summary>
		/// <returns>The BASE64-encoded artifact.</returns>
		public override string ToString()
		{
			return Convert.ToBase64String(ToArray());
		}

		#endregion
	}
}
