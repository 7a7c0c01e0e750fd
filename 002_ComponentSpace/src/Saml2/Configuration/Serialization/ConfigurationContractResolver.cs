/*
 * Orders each type's serialized properties alphabetically by JSON name, so ConfigurationSerializer
 * writes configuration JSON in a predictable order.
 */
namespace ComponentSpace.Saml2.Configuration.Serialization
{
	class ConfigurationContractResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
	{
		protected override IList<Newtonsoft.Json.Serialization.JsonProperty> CreateProperties(Type type, Newtonsoft.Json.MemberSerialization memberSerialization)
		{
			var properties = base.CreateProperties(type, memberSerialization);

			// For example, a provider's Description, LocalCertificates and Name are written in
			// that order.
			return properties.OrderBy(p => p.PropertyName).ToList();
		}
	}
}
