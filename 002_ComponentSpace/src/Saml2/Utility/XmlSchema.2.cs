using System;

namespace ComponentSpace.SAML2.Utility
{
	/// <summary>
	/// Defines the XML Schema namespace URIs, prefixes, simple types and other constants.
	/// </summary>
	public static class XmlSchema
	{
		/// <summary>
		/// Return the qualified simple type, e.g. xs:string.
		/// </summary>
		/// <param name="simpleType">The simple type, e.g. string.</param>
		/// <returns>The qualified type.</returns>
		public static string GetQualifiedSimpleType(string simpleType)
		{
			return $"{Prefixes.XS}:{simpleType}";
		}

		/// <summary>
		/// Return the simple type, e.g. string, given the qualified type, e.g. xs:string.
		/// </summary>
		/// <param name="qualifiedSimpleType">The qualified type.</param>
		/// <returns>The simple type.</returns>
		public static string GetSimpleType(string qualifiedSimpleType)
		{
			if (!qualifiedSimpleType.StartsWith(Prefixes.XS + ":"))
			{
				return qualifiedSimpleType;
			}

			return qualifiedSimpleType.Substring(Prefixes.XS.Length + 1);
		}

		/// <summary>
		/// XML Schema namespace URIs.
		/// </summary>
		public static class NamespaceURIs
		{
			/// <summary>The XML Schema namespace URI.</summary>
			public const string XMLSchema = "http://www.w3.org/2001/XMLSchema";
			/// <summary>The XML Schema instance namespace URI.</summary>
			public const string XMLSchemaInstance = "http://www.w3.org/2001/XMLSchema-instance";
		}

		/// <summary>
		/// XML Schema prefixes.
		/// </summary>
		public static class Prefixes
		{
			/// <summary>The XML Schema prefix.</summary>
			public const string XS = "xs";
			/// <summary>The XML Schema instance prefix.</summary>
			public const string XSI = "xsi";
		}

		/// <summary>
		/// XML Schema simple types.
		/// </summary>
		public static class SimpleTypes
		{
			/// <summary>The string simple type.</summary>
			public const string String = "string";
			/// <summary>The normalized string simple type.</summary>
			public const string NormalizedString = "normalizedString";
			/// <summary>The token simple type.</summary>
			public const string Token = "token";
			/// <summary>The Base64 binary simple type.</summary>
			public const string Base64Binary = "base64Binary";
			/// <summary>The hex binary simple type.</summary>
			public const string HexBinary = "hexBinary";
			/// <summary>The integer simple type.</summary>
			public const string Integer = "integer";
			/// <summary>The positive integer simple type.</summary>
			public const string PositiveInteger = "positiveInteger";
			/// <summary>The negative integer simple type.</summary>
			public const string NegativeInteger = "negativeInteger";
			/// <summary>The non-negative integer simple type.</summary>
			public const string NonNegativeInteger = "nonNegativeInteger";
			/// <summary>The non-positive integer simple type.</summary>
			public const string NonPostiveInteger = "nonPositiveInteger";
			/// <summary>The long simple type.</summary>
			public const string Long = "long";
			/// <summary>The unsigned long simple type.</summary>
			public const string UnsignedLong = "unsignedLong";
			/// <summary>The int simple type.</summary>
			public const string Int = "int";
			/// <summary>The unsigned int simple type.</summary>
			public const string UnsignedInt = "unsignedInt";
			/// <summary>The short simple type.</summary>
			public const string Short = "short";
			/// <summary>The unsigned short simple type.</summary>
			public const string UnsignedShort = "unsignedShort";
			/// <summary>The byte simple type.</summary>
			public const string Byte = "byte";
			/// <summary>The unsigned byte simple type.</summary>
			public const string UnsignedByte = "unsignedByte";
			/// <summary>The decimal simple type.</summary>
			public const string Decimal = "decimal";
			/// <summary>The float simple type.</summary>
			public const string Float = "float";
			/// <summary>The double simple type.</summary>
			public const string Double = "double";
			/// <summary>The boolean simple type.</summary>
			public const string Boolean = "boolean";
			/// <summary>The duration simple type.</summary>
			public const string Duration = "duration";
			/// <summary>The date/time simple type.</summary>
			public const string DateTime = "dateTime";
			/// <summary>The date simple type.</summary>
			public const string Date = "date";
			/// <summary>The time simple type.</summary>
			public const string Time = "time";
			/// <summary>The Gregorian year simple type.</summary>
			public const string GregorianYear = "gYear";
			/// <summary>The Gregorian year/month simple type.</summary>
			public const string GregorianYearMonth = "gYearMonth";
			/// <summary>The Gregorian month simple type.</summary>
			public const string GregorianMonth = "gMonth";
			/// <summary>The Gregorian month/day simple type.</summary>
			public const string GregorianMonthDay = "gMonthDay";
			/// <summary>The Gregorian day simple type.</summary>
			public const string GregorianDay = "gDay";
			/// <summary>The name simple type.</summary>
			public const string Name = "Name";
			/// <summary>The qualified name simple type.</summary>
			public const string QualifiedName = "QName";
			/// <summary>The non-colonized name simple type.</summary>
			public const string NCName = "NCName";
			/// <summary>The any URI simple type.</summary>
			public const string AnyURI = "anyURI";
			/// <summary>The language simple type.</summary>
			public const string Language = "language";
			/// <summary>The ID simple type.</summary>
			public const string ID = "ID";
			/// <summary>The IDREF simple type.</summary>
			public const string IDREF = "IDREF";
			/// <summary>The IDREFS simple type.</summary>
			public const string IDREFS = "IDREFS";
			/// <summary>The ENTITY simple type.</summary>
			public const string ENTITY = "ENTITY";
			/// <summary>The ENTITIES simple type.</summary>
			public const string ENTITIES = "ENTITIES";
			/// <summary>The NOTATION simple type.</summary>
			public const string NOTATION = "NOTATION";
			/// <summary>The NMTOKEN simple type.</summary>
			public const string NMTOKEN = "NMTOKEN";
			/// <summary>The NMTOKENS simple type.</summary>
			public const string NMTOKENS = "NMTOKENS";
		}
	}
}
