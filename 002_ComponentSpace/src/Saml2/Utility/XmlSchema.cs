using Microsoft.Extensions.Logging;
using System;

namespace ComponentSpace.Saml2.Utility
{
	/// <summary>
	/// Provides utility XML schema related capabilities.
	/// </summary>
	internal class XmlSchema
	{
		private readonly ILogger<XmlSchema> logger = LogUtility.LoggerFactory.CreateLogger<XmlSchema>();

		/// <summary>
		/// Gets a qualified simple type.
		/// </summary>
		/// <param name="simpleType">A simple type such as "string" or "dateTime".</param>
		/// <returns>The qualified simple type such as "xs:string".</returns>
		public static string GetQualifiedSimpleType(string simpleType)
		{
			return Prefixes.XS + ":" + simpleType;
		}

		/// <summary>
		/// Gets a simple type.
		/// </summary>
		/// <param name="qualifiedSimpleType">A qualified simple type such as "xs:string" or "xs:dateTime".</param>
		/// <returns>The simple type such as "string".</returns>
		public static string GetSimpleType(string qualifiedSimpleType)
		{
			if (!qualifiedSimpleType.StartsWith(Prefixes.XS + ":"))
			{
				return qualifiedSimpleType;
			}

			return qualifiedSimpleType.Substring((Prefixes.XS + ":").Length);
		}

		/// <summary>
		/// XML schema namespace URIs.
		/// </summary>
		public static class NamespaceUris
		{
			public const string XmlSchema = "http://www.w3.org/2001/XMLSchema";
			public const string XmlSchemaInstance = "http://www.w3.org/2001/XMLSchema-instance";
		}

		/// <summary>
		/// XML schema namespace prefixes.
		/// </summary>
		public static class Prefixes
		{
			public const string XS = "xs";
			public const string XSI = "xsi";
		}

		// XML schema simple types.

		/// <summary>
		/// SAML XML schema simple types.
		/// </summary>
		public static class SimpleTypes
		{
			public const string String = "string";
			public const string NormalizedString = "normalizedString";
			public const string Token = "token";
			public const string Base64Binary = "base64Binary";
			public const string HexBinary = "hexBinary";
			public const string Integer = "integer";
			public const string PositiveInteger = "positiveInteger";
			public const string NegativeInteger = "negativeInteger";
			public const string NonNegativeInteger = "nonNegativeInteger";
			public const string NonPostiveInteger = "nonPositiveInteger";
			public const string Long = "long";
			public const string UnsignedLong = "unsignedLong";
			public const string Int = "int";
			public const string UnsignedInt = "unsignedInt";
			public const string Short = "short";
			public const string UnsignedShort = "unsignedShort";
			public const string Byte = "byte";
			public const string UnsignedByte = "unsignedByte";
			public const string Decimal = "decimal";
			public const string Float = "float";
			public const string Double = "double";
			public const string Boolean = "boolean";
			public const string Duration = "duration";
			public const string DateTime = "dateTime";
			public const string Date = "date";
			public const string Time = "time";
			public const string GregorianYear = "gYear";
			public const string GregorianYearMonth = "gYearMonth";
			public const string GregorianMonth = "gMonth";
			public const string GregorianMonthDay = "gMonthDay";
			public const string GregorianDay = "gDay";
			public const string Name = "Name";
			public const string QualifiedName = "QName";
			public const string NonColonizedName = "NCName";
			public const string AnyUri = "anyURI";
			public const string Language = "language";
			public const string ID = "ID";
			public const string IDRef = "IDREF";
			public const string IDRefs = "IDREFS";
			public const string Entity = "ENTITY";
			public const string Entities = "ENTITIES";
			public const string Notation = "NOTATION";
			public const string NameToken = "NMTOKEN";
			public const string NameTokens = "NMTOKENS";
		}
	}
}
