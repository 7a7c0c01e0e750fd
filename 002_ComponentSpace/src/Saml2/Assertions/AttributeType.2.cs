namespace ComponentSpace.SAML2.Assertions
{
	using System;
	using System.Xml;
	using System.Collections;
    using System.Collections.Generic;

	/// <summary>
	/// Defines an attribute which is a named value of some type.
	/// </summary>
	public class AttributeType
	{
		private string name;							// The name.
		private string nameFormat;						// The name format.
		private string friendlyName;					// The friendly name.
		private IList<AttributeValue> attributeValues = new List<AttributeValue>();
		private static IDictionary<string, IAttributeValueSerializer> attributeValueSerializers = new Dictionary<string, IAttributeValueSerializer>();
		private const string attributeValueSerializerKeySeparator = "#";

		/// <summary>
		/// Create an attribute value serializer registration key.
		/// </summary>
		/// <param name="name">The attribute name.</param>
		/// <param name="nameFormat">The attribute name format.</param>
		/// <returns>The key.</returns>
		private static string CreateAttributeValueSerializerKey(string name, string nameFormat)
		{
			return name + attributeValueSerializerKeySeparator + nameFormat;
		}

		/// <summary>
		/// Registers a serializer for an attribute value.
		/// </summary>
		/// <param name="name">The attribute name.</param>
		/// <param name="nameFormat">The attribute name format.</param>
		/// <param name="attributeValueSerializer">The attribute value serializer.</param>
		/// <remarks>
		/// The serializer is specific to the attribute name and name format. Partial matching
		/// is supported by specifying null for the name and/or name format.
		/// </remarks>
		public static void RegisterAttributeValueSerializer(string name, string nameFormat, IAttributeValueSerializer attributeValueSerializer)
		{
			string key = CreateAttributeValueSerializerKey(name, nameFormat);
			attributeValueSerializers.Add(key, attributeValueSerializer);
		}

		/// <summary>
		/// Deregisters a serializer for an attribute value.
		/// </summary>
		/// <param name="name">The attribute name.</param>
		/// <param name="nameFormat">The attribute name format.</param>
		/// <seealso cref="RegisterAttributeValueSerializer"/>
		public static void DeregisterAttributeValueSerializer(string name, string nameFormat)
		{
			string key = CreateAttributeValueSerializerKey(name, nameFormat);

			if (attributeValueSerializers.ContainsKey(key))
			{
				attributeValueSerializers.Remove(key);
			}
		}

		/// <summary>
		/// Determines if an attribute value serializer is registered for the specified name and name format.
		/// </summary>
		/// <param name="name">The attribute name.</param>
		/// <param name="nameFormat">The attribute name format.</param>
		/// <returns><b>true</b> if a serializer is registered; <i>false</i> otherwise.</returns>
		/// <seealso cref="RegisterAttributeValueSerializer"/>
		public static bool IsAttributeValueSerializerRegistered(string name, string nameFormat)
		{
			string key = CreateAttributeValueSerializerKey(name, nameFormat);
			return attributeValueSerializers.ContainsKey(key);
		}

		/// <summary>
		/// Gets the serializer for the specified attribute name and name format. 
		/// </summary>
		/// <param name="name">The attribute name.</param>
		/// <param name="nameFormat">The attribute name format.</param>
		/// <returns>The registered serializer or a string serializer if none is registered.</returns>
		/// <seealso cref="RegisterAttributeValueSerializer"/>
		public static IAttributeValueSerializer GetAttributeValueSerializer(string name, string nameFormat)
		{
			string key = CreateAttributeValueSerializerKey(name, nameFormat);

			if (attributeValueSerializers.ContainsKey(key))
			{
				return attributeValueSerializers[key];
			}

			key = CreateAttributeValueSerializerKey(name, null);

			if (attributeValueSerializers.ContainsKey(key))
			{
				return attributeValueSerializers[key];
			}

			key = CreateAttributeValueSerializerKey(null, nameFormat);

			if (attributeValueSerializers.ContainsKey(key))
			{
				return attributeValueSerializers[key];
			}

			key = CreateAttributeValueSerializerKey(null, null);

			if (attributeValueSerializers.ContainsKey(key))
			{
				return attributeValueSerializers[key];
			}

            return new StringAttributeValueSerializer();
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public AttributeType()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="nameFormat">The name format.</param>
		/// <param name="friendlyName">The friendly name.</param>
		public AttributeType(string name, string nameFormat, string friendlyName)
		{
			this.name = name;
			this.nameFormat = nameFormat;
			this.friendlyName = friendlyName;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="nameFormat">The name format.</param>
		/// <param name="friendlyName">The friendly name.</param>
		/// <param name="attributeValue">The attribute value.</param>
		public AttributeType(string name, string nameFormat, string friendlyName, string attributeValue)
		{
			this.name = name;
			this.nameFormat = nameFormat;
			this.friendlyName = friendlyName;
			attributeValues.Add(new AttributeValue(attributeValue));
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="nameFormat">The name format.</param>
		/// <param name="friendlyName">The friendly name.</param>
		/// <param name="attributeType">The attribute value type xsi:type.</param>
		/// <param name="attributeValue">The attribute value.</param>
		public AttributeType(string name, string nameFormat, string friendlyName, string attributeType, string attributeValue)
		{
			this.name = name;
			this.nameFormat = nameFormat;
			this.friendlyName = friendlyName;
			attributeValues.Add(new AttributeValue(attributeType, attributeValue));
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="nameFormat">The name format.</param>
		/// <param name="friendlyName">The friendly name.</param>
		/// <param name="attributeType">The attribute value type xsi:type.</param>
		/// <param name="attributeValue">The attribute value.</param>
		public AttributeType(string name, string nameFormat, string friendlyName, string attributeType, object attributeValue)
		{
			this.name = name;
			this.nameFormat = nameFormat;
			this.friendlyName = friendlyName;
			attributeValues.Add(new AttributeValue(attributeType, attributeValue));
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="xmlElement">The XML.</param>
        public AttributeType(System.Xml.XmlElement xmlElement)
		{
			if (xmlElement.HasAttribute("Name")) name = xmlElement.GetAttribute("Name").Trim();
			if (xmlElement.HasAttribute("NameFormat")) nameFormat = xmlElement.GetAttribute("NameFormat").Trim();
			if (xmlElement.HasAttribute("FriendlyName")) friendlyName = xmlElement.GetAttribute("FriendlyName").Trim();

            IAttributeValueSerializer attributeValueSerializer = GetAttributeValueSerializer(name, nameFormat);

            foreach (XmlNode xmlNode in xmlElement.ChildNodes)
			{
				if (xmlNode is XmlElement)
				{
					XmlElement e = (XmlElement)xmlNode;

					if (AttributeValue.IsValid(e)) attributeValues.Add(new AttributeValue(e, attributeValueSerializer));
				}
			}
		}

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		public string Name
		{
			get {return name;}
			set {name = value;}
		}

		/// <summary>
		/// Gets or sets the name format.
		/// </summary>
		public string NameFormat
		{
			get {return nameFormat;}
			set {nameFormat = value;}
		}

		/// <summary>
		/// Gets or sets the friendly name.
		/// </summary>
		public string FriendlyName
		{
			get {return friendlyName;}
			set {friendlyName = value;}
		}

		/// <summary>
		/// Gets or sets the attribute value. This is a IList of AttributeValue instances.
		/// </summary>
		public IList<AttributeValue> Values
		{
			get {return attributeValues;}
			set {attributeValues = value;}
		}

		/// <summary>
		/// Serializes to XML.
		/// </summary>
		/// <param name="xmlElement">The attribute element.</param>
		public void ToXml(System.Xml.XmlElement xmlElement)
		{
			if (!String.IsNullOrEmpty(name)) xmlElement.SetAttribute("Name", name);
			if (!String.IsNullOrEmpty(nameFormat)) xmlElement.SetAttribute("NameFormat", nameFormat);
			if (!String.IsNullOrEmpty(friendlyName)) xmlElement.SetAttribute("FriendlyName", friendlyName);

            IAttributeValueSerializer attributeValueSerializer = GetAttributeValueSerializer(name, nameFormat);

            foreach (AttributeValue attributeValue in attributeValues)
			{
				xmlElement.AppendChild(attributeValue.ToXml(xmlElement.OwnerDocument, attributeValueSerializer));
			}
		}
	}
}
