using Newtonsoft.Json;

namespace ComponentSpace.Saml2.Configuration
{
	/// <summary>
	/// Represents an entity.
	/// </summary>
	public abstract class Entity
	{
		/// <summary>
		/// The entity identifier.
		/// </summary>
		[JsonIgnore]
		public int Id { get; set; }
	}
}
