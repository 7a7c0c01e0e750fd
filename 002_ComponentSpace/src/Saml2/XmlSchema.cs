namespace ComponentSpace.SAML2
{
        /// <summary>
        /// Provides static utility class for working with XML schema.
        /// </summary>
        public static class XmlSchema
        {
                /// <summary>
                /// Represents the well-known XML Schema namespace URIs.
                /// </summary>
                public static class NamespaceURIs
                {
                        /// <summary>
                        /// Specifies the XML Schema namespace URI.
                        /// </summary>
                        public const string XMLSchema = "http://www.w3.org/2001/XMLSchema";

                        /// <summary>
                        /// Specifies the XML Schema Instance namespace URI.
                        /// </summary>
                        public const string XMLSchemaInstance = "http://www.w3.org/2001/XMLSchema-instance";
                }

                /// <summary>
                /// Represents the well-known XML Schema prefixes.
                /// </summary>
                public static class Prefixes
                {
                        /// <summary>
                        /// Specifies the XML Schema prefix.
                        /// </summary>
                        public const string XS = "xs";

                        /// <summary>
                        /// Specifies the XML Schema Instance prefix.
                        /// </summary>
                        public const string XSI = "xsi";
                }

                /// <summary>
                /// Represents the well-known XML Schema simple types.
                /// </summary>
                public static class SimpleTypes
                {
                        /// <summary>
                        /// Specifies the <i>xs:string</i> simple type.
                        /// </summary>
                        public const string String = "string";

                        /// <summary>
                        /// Specifies the <i>xs:normalizedString</i> simple type.
                        /// </summary>
                        public const string NormalizedString = "normalizedString";

                        /// <summary>
                        /// Specifies the <i>xs:token</i> simple type.
                        /// </summary>
                        public const string Token = "token";

                        /// <summary>
                        /// Specifies the <i>xs:base64Binary</i> simple type.
                        /// </summary>
                        public const string Base64Binary = "base64Binary";

                        /// <summary>
                        /// Specifies the <i>xs:hexBinary</i> simple type.
                        /// </summary>
                        public const string HexBinary = "hexBinary";

                        /// <summary>
                        /// Specifies the <i>xs:integer</i> simple type.
                        /// </summary>
                        public const string Integer = "integer";

                        /// <summary>
                        /// Specifies the <i>xs:positiveInteger</i> simple type.
                        /// </summary>
                        public const string PositiveInteger = "positiveInteger";

                        /// <summary>
                        /// Specifies the <i>xs:negativeInteger</i> simple type.
                        /// </summary>
                        public const string NegativeInteger = "negativeInteger";

                        /// <summary>
                        /// Specifies the <i>xs:nonNegativeInteger</i> simple type.
                        /// </summary>
                        public const string NonNegativeInteger = "nonNegativeInteger";

                        /// <summary>
                        /// Specifies the <i>xs:nonPostiveInteger</i> simple type.
                        /// </summary>
                        public const string NonPostiveInteger = "nonPositiveInteger";

                        /// <summary>
                        /// Specifies the <i>xs:long</i> simple type.
                        /// </summary>
                        public const string Long = "long";

                        /// <summary>
                        /// Specifies the <i>xs:unsignedLong</i> simple type.
                        /// </summary>
                        public const string UnsignedLong = "unsignedLong";

                        /// <summary>
                        /// Specifies the <i>xs:int</i> simple type.
                        /// </summary>
                        public const string Int = "int";

                        /// <summary>
                        /// Specifies the <i>xs:unsignedInt</i> simple type.
                        /// </summary>
                        public const string UnsignedInt = "unsignedInt";

                        /// <summary>
                        /// Specifies the <i>xs:short</i> simple type.
                        /// </summary>
                        public const string Short = "short";

                        /// <summary>
                        /// Specifies the <i>xs:unsignedShort</i> simple type.
                        /// </summary>
                        public const string UnsignedShort = "unsignedShort";

                        /// <summary>
                        /// Specifies the <i>xs:byte</i> simple type.
                        /// </summary>
                        public const string Byte = "byte";

                        /// <summary>
                        /// Specifies the <i>xs:unsignedByte</i> simple type.
                        /// </summary>
                        public const string UnsignedByte = "unsignedByte";

                        /// <summary>
                        /// Specifies the <i>xs:decimal</i> simple type.
                        /// </summary>
                        public const string Decimal = "decimal";

                        /// <summary>
                        /// Specifies the <i>xs:float</i> simple type.
                        /// </summary>
                        public const string Float = "float";

                        /// <summary>
                        /// Specifies the <i>xs:double</i> simple type.
                        /// </summary>
                        public const string Double = "double";

                        /// <summary>
                        /// Specifies the <i>xs:boolean</i> simple type.
                        /// </summary>
                        public const string Boolean = "boolean";

                        /// <summary>
                        /// Specifies the <i>xs:duration</i> simple type.
                        /// </summary>
                        public const string Duration = "duration";

                        /// <summary>
                        /// Specifies the <i>xs:dateTime</i> simple type.
                        /// </summary>
                        public const string DateTime = "dateTime";

                        /// <summary>
                        /// Specifies the <i>xs:date</i> simple type.
                        /// </summary>
                        public const string Date = "date";

                        /// <summary>
                        /// Specifies the <i>xs:time</i> simple type.
                        /// </summary>
                        public const string Time = "time";

                        /// <summary>
                        /// Specifies the <i>xs:gYear</i> simple type.
                        /// </summary>
                        public const string GregorianYear = "gYear";

                        /// <summary>
                        /// Specifies the <i>xs:gYearMonth</i> simple type.
                        /// </summary>
                        public const string GregorianYearMonth = "gYearMonth";

                        /// <summary>
                        /// Specifies the <i>xs:gMonth</i> simple type.
                        /// </summary>
                        public const string GregorianMonth = "gMonth";

                        /// <summary>
                        /// Specifies the <i>xs:gMonthDay</i> simple type.
                        /// </summary>
                        public const string GregorianMonthDay = "gMonthDay";

                        /// <summary>
                        /// Specifies the <i>xs:gDay</i> simple type.
                        /// </summary>
                        public const string GregorianDay = "gDay";

                        /// <summary>
                        /// Specifies the <i>xs:Name</i> simple type.
                        /// </summary>
                        public const string Name = "Name";

                        /// <summary>
                        /// Specifies the <i>xs:QName</i> simple type.
                        /// </summary>
                        public const string QualifiedName = "QName";

                        /// <summary>
                        /// Specifies the <i>xs:NCName</i> simple type.
                        /// </summary>
                        public const string NCName = "NCName";

                        /// <summary>
                        /// Specifies the <i>xs:anyURI</i> simple type.
                        /// </summary>
                        public const string AnyURI = "anyURI";

                        /// <summary>
                        /// Specifies the <i>xs:language</i> simple type.
                        /// </summary>
                        public const string Language = "language";

                        /// <summary>
                        /// Specifies the <i>xs:ID</i> simple type.
                        /// </summary>
                        public const string ID = "ID";

                        /// <summary>
                        /// Specifies the <i>xs:IDREF</i> simple type.
                        /// </summary>
                        public const string IDREF = "IDREF";

                        /// <summary>
                        /// Specifies the <i>xs:IDREFS</i> simple type.
                        /// </summary>
                        public const string IDREFS = "IDREFS";

                        /// <summary>
                        /// Specifies the <i>xs:ENTITY</i> simple type.
                        /// </summary>
                        public const string ENTITY = "ENTITY";

                        /// <summary>
                        /// Specifies the <i>xs:ENTITIES</i> simple type.
                        /// </summary>
                        public const string ENTITIES = "ENTITIES";

                        /// <summary>
                        /// Specifies the <i>xs:NOTATION</i> simple type.
                        /// </summary>
                        public const string NOTATION = "NOTATION";

                        /// <summary>
                        /// Specifies the <i>xs:NMTOKEN</i> simple type.
                        /// </summary>
                        public const string NMTOKEN = "NMTOKEN";

                        /// <summary>
                        /// Specifies the <i>xs:NMTOKENS</i> simple type.
                        /// </summary>
                        public const string NMTOKENS = "NMTOKENS";
                }

		#region Methods
		/// <summary>
		/// Returns the qualified XML Schema simple type.
		/// </summary>
		/// <param name="simpleType">The simple type.</param>
		public static string GetQualifiedSimpleType(string simpleType)
		{
			return string.Format("{0}:{1}", Prefixes.XS, simpleType);
		}

		/// <summary>
		/// Returns the simple type.
		/// </summary>
		/// <param name="qualifiedSimpleType">The qualified simple type.</param>
		public static string GetSimpleType(string qualifiedSimpleType)
		{
			if (!qualifiedSimpleType.StartsWith(XmlSchema.Prefixes.XS + ":"))
			{
				return qualifiedSimpleType;
			}

			return qualifiedSimpleType.Substring((XmlSchema.Prefixes.XS + ":").Length);
		}
		#endregion
	}
}
