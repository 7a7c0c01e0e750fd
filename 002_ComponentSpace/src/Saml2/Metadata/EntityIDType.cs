using System;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Metadata
{
	/// <summary>
	/// The SAML metadata EntityIDType element.
	/// </summary>
	public class EntityIDType
	{
		#region Constants
		
		public const int MaxLength = 1024;

		#endregion
		
		#region Properties

		public string Uri { get; set; }
		
		#endregion
	}
}
