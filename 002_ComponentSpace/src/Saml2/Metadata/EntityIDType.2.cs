#region Using directives

using ComponentSpace.SAML2.Exceptions;

#endregion

namespace ComponentSpace.SAML2.Metadata
{
	/// <summary>
	/// Class encapsulating the SAML EntityIDType.
	/// </summary>
	public class EntityIDType
	{
		public const int MaxLength = 1024;

		#region Constructors

		/// <summary>
		/// Default constructor.
		/// </summary>
		public EntityIDType()
		{
		}

		/// <summary>
		/// Constructor accepting a URI.
		/// </summary>
		/// <param name="uri">URI.</param>
		public EntityIDType(string uri)
		{
			if (!string.IsNullOrEmpty(uri) && uri.Length > MaxLength)
				throw new SAMLSerializationException("The entity ID URI is too long.");

			this.uri = uri;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the URI.
		/// </summary>
		/// <value>URI.</value>
		public string URI
		{
			get {return uri;}
			set {uri = value;}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Get the URI.
		/// </summary>
		public override string ToString()
		{
			return uri;
		}

		#endregion

		#region Private Fields
		
		string uri;
		
		#endregion
	}
}
