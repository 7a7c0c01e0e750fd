namespace ComponentSpace.SAML2.Configuration
{
	/// <summary>
	/// Represents a database entity.
	/// </summary>
	public abstract class Entity
	{
		/// <summary>
		/// Primary key.
		/// </summary>
		public int Id { get; set; }

		/// <summary>
		/// Constructs an entity.
		/// </summary>
		protected Entity()
		{
		}
	}
}
