namespace ComponentSpace.SAML2.Bindings
{
  using ComponentSpace.SAML2.Exceptions;

  /// <summary>
  /// This class provides the HTTP artifact.
  /// </summary>
  public abstract class HTTPArtifact
  {
    /// <summary>
    /// Type code length.
    /// </summary>
    public const int TypeCodeLength = 2;
    
    /// <summary>
    /// Endpoint index length.
    /// </summary>
    public const int EndpointIndexLength = 2;

    /// <summary>
    /// Artifact length minimum.
    /// </summary>
    public const int ArtifactMinimumLength = EndpointIndexLength + TypeCodeLength;

    private byte[] typeCode;
    private byte[] endpointIndex = new byte[EndpointIndexLength];

    /// <summary>
    /// The constructor.
    /// </summary>
    public HTTPArtifact()
    {
    }

    /// <summary>
    /// The constructor.
    /// </summary>
    /// <param name="typeCode">The type code.</param>
    public HTTPArtifact(byte[] typeCode)
    {
      TypeCode = typeCode;
    }

    /// <summary>
    /// The constructor.
    /// </summary>
    /// <param name="typeCode">The type code.</param>
    /// <param name="endpointIndex">The endpoint index.</param>
    public HTTPArtifact(byte[] typeCode, byte[] endpointIndex)
    {
      TypeCode = typeCode;
      EndpointIndex = endpointIndex;
    }

    /// <summary>
    /// Gets or sets the type code.
    /// </summary>
    /// <value>The type code.</value>
    public byte[] TypeCode
    {
      get {return typeCode;}

      set
      {
        if (value.Length != TypeCodeLength)
        {
          throw new SAMLBindingException("The artifact type code length is invalid.");
        }

        typeCode = value;
      }
    }

    /// <summary>
    /// Gets or sets the endpoint index.
    /// </summary>
    /// <value>The endpoint index.</value>
    public byte[] EndpointIndex
    {
      get {return endpointIndex;}

      set
      {
        if (value.Length != EndpointIndexLength)
        {
          throw new SAMLBindingException("The artifact endpoint index length is invalid.");
        }

        endpointIndex = value;
      }
    }

    /// <summary>
    /// Load the artifact from a byte array.
    /// </summary>
    /// <param name="artifact">The artifact as a byte array.</param>
    public void FromArray(byte[] artifact)
    {
      if (artifact.Length < ArtifactMinimumLength)
      {
        throw new SAMLBindingException("The artifact is too short.");
      }

      typeCode = new byte[TypeCodeLength];
      endpointIndex = new byte[EndpointIndexLength];
      
      // Assume type code is first.
      // Assume endpoint index is second.
      System.Array.Copy(artifact, 0, typeCode, 0, TypeCodeLength);
      System.Array.Copy(artifact, TypeCodeLength, endpointIndex, 0, EndpointIndexLength);
    }

    /// <summary>
    /// Get the byte array version of the artifact.
    /// </summary>
    /// <returns>The artifact byte array.</returns>
    public byte[] ToArray()
    {
      byte[] artifact = new byte[HTTPArtifact.ArtifactMinimumLength];
      
      // Assume type code is first.
      // Assume endpoint index is second.
      if (typeCode != null)
      {
        System.Array.Copy(this.typeCode, artifact, TypeCodeLength);
      }

      if (endpointIndex != null)
      {
        System.Array.Copy(this.endpointIndex, 0, artifact, TypeCodeLength, EndpointIndexLength);
      }

      return artifact;
    }
  }
}
