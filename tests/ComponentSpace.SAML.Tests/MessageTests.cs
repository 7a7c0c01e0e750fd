/*
 * Round-trips SAML 1.x statements, conditions and queries through XML. Each round-trip test builds
 * an object, writes it with ToXml into a new document through AppendToNewDocument, and parses the
 * serialized text again with TestData.Reload. It then compares the parsed fields with the ones it
 * set. Alice and AssertAlice give every statement and subject query the same subject and the same
 * checks on it. Other tests read elements loaded straight from text, checking that unset optional
 * values are left out, that a registered attribute value serializer is used, and that protocol
 * elements carry the protocol namespace.
 */
using System;
using System.Xml;
using ComponentSpace.SAML.Assertions;
using ComponentSpace.SAML.Protocol;
using Xunit;
using SamlAction = ComponentSpace.SAML.Assertions.Action;
using SamlAttribute = ComponentSpace.SAML.Assertions.Attribute;

namespace ComponentSpace.SAML.Tests
{
    /// <summary>
    /// Statements, conditions, queries and the three mended slips, each written to XML and read back.
    /// </summary>
    public class MessageTests
    {
        /// <summary>
        /// Returns a new subject on each call, so every statement or query owns its own instance;
        /// the qualifier is set separately so the round trip also covers this optional attribute.
        /// </summary>
        private static Subject Alice()
        {
            Subject subject = new Subject(new NameIdentifier("alice", "urn:oasis:names:tc:SAML:1.1:nameid-format:unspecified"), new SubjectConfirmation("urn:oasis:names:tc:SAML:1.0:cm:bearer"));
            subject.NameIdentifier.NameQualifier = "https://idp.example.com";
            return subject;
        }

        /// <summary>
        /// Checks every field Alice sets, including NameQualifier and the confirmation method list,
        /// so a reader that drops any one of them fails here.
        /// </summary>
        private static void AssertAlice(Subject subject)
        {
            Assert.Equal("alice", subject.NameIdentifier.Name);
            Assert.Equal("urn:oasis:names:tc:SAML:1.1:nameid-format:unspecified", subject.NameIdentifier.Format);
            Assert.Equal("https://idp.example.com", subject.NameIdentifier.NameQualifier);
            Assert.Equal(new[] { "urn:oasis:names:tc:SAML:1.0:cm:bearer" }, subject.SubjectConfirmation.ConfirmationMethods);
        }

        [Fact]
        public void AuthenticationStatement_RoundTripsSubjectMethodAndInstant()
        {
            AuthenticationStatement statement = new AuthenticationStatement();
            statement.Subject = Alice();
            statement.AuthenticationMethod = "urn:oasis:names:tc:SAML:1.0:am:password";
            statement.AuthenticationInstant = new DateTime(2026, 12, 18, 10, 0, 0, DateTimeKind.Utc);

            // Reload parses the serialized document text, so the parser sees only what ToXml
            // actually wrote and not the in-memory nodes.
            AuthenticationStatement parsed = new AuthenticationStatement(TestData.Reload(AppendToNewDocument(statement.ToXml)));

            AssertAlice(parsed.Subject);
            Assert.Equal(statement.AuthenticationMethod, parsed.AuthenticationMethod);
            // DateTime equality compares ticks and ignores Kind, so this passes when the written
            // instant reads back to the same moment.
            Assert.Equal(statement.AuthenticationInstant, parsed.AuthenticationInstant);
            // An element of another statement type must make the constructor throw.
            Assert.Throws<SAMLSerializationException>(() => new AuthenticationStatement(TestData.Load("<saml:AttributeStatement " + TestData.AssertionNamespaces + "/>")));
        }

        [Fact]
        public void AuthorizationDecisionStatement_RoundTripsDecisionActionsAndEvidence_AndRejectsAnUnknownDecision()
        {
            AuthorizationDecisionStatement statement = new AuthorizationDecisionStatement();
            statement.Subject = Alice();
            statement.Resource = "https://sp.example.com/report";
            statement.Decision = Decision.Deny;
            statement.Actions.Add(new SamlAction(SamlAction.Namespaces.GHPP, "GET"));
            statement.Evidence = new Evidence();
            statement.Evidence.EvidenceList.Add(new AssertionIDReference("_a1"));

            // The reloaded element is kept so that it can be altered below and parsed a second
            // time.
            XmlElement xml = TestData.Reload(AppendToNewDocument(statement.ToXml));
            AuthorizationDecisionStatement parsed = new AuthorizationDecisionStatement(xml);

            Assert.Equal(Decision.Deny, parsed.Decision);
            Assert.Equal("https://sp.example.com/report", parsed.Resource);
            Assert.Equal("GET", parsed.Actions[0].ActionValue);
            // The evidence entry is cast to its concrete type, so this fails if the reader built
            // some other evidence kind.
            Assert.Equal("_a1", ((AssertionIDReference)parsed.Evidence.EvidenceList[0]).Reference);

            // Only the Decision attribute changes on an otherwise valid element, so the exception
            // can come only from the unknown decision value.
            xml.SetAttribute("Decision", "Maybe");
            Assert.Throws<SAMLSerializationException>(() => new AuthorizationDecisionStatement(xml));
        }

        [Fact]
        public void Conditions_WriteOnlyTheTimesSetAndKeepTheirConditions()
        {
            // NotBefore is given and NotOnOrAfter is not, to see how an absent time is represented
            // and written.
            XmlElement xml = TestData.Load("<saml:Conditions " + TestData.AssertionNamespaces + " NotBefore=\"2026-12-18T10:00:00Z\"><saml:AudienceRestrictionCondition><saml:Audience>https://sp.example.com</saml:Audience></saml:AudienceRestrictionCondition></saml:Conditions>");

            Conditions conditions = new Conditions(xml);
            XmlElement written = conditions.ToXml(new XmlDocument());

            Assert.Equal(new DateTime(2026, 12, 18, 10, 0, 0, DateTimeKind.Utc), conditions.NotBefore);
            // An absent time reads as DateTime.MinValue, and the next check shows that no
            // NotOnOrAfter attribute is written for it.
            Assert.Equal(DateTime.MinValue, conditions.NotOnOrAfter);
            Assert.False(written.HasAttribute("NotOnOrAfter"));
            // The indexer finds the child by local name and namespace, so the condition must be
            // written in the assertion namespace with its audience text.
            Assert.Equal("https://sp.example.com", written["AudienceRestrictionCondition", SAML.NamespaceURI].InnerText);
        }

        [Fact]
        public void Attribute_UsesTheSerializerRegisteredForItsName()
        {
            // The registration is keyed on the name policy and a null second argument; finally
            // deregisters the same pair, so the serializer does not reach other tests.
            SamlAttribute.RegisterAttributeValueSerializer("policy", null, new XmlAttributeValueSerializer());
            try
            {
                XmlElement xml = TestData.Load("<saml:Attribute " + TestData.AssertionNamespaces + " AttributeName=\"policy\" AttributeNamespace=\"urn:x\"><saml:AttributeValue><p:Policy xmlns:p=\"urn:p\"/></saml:AttributeValue></saml:Attribute>");
                XmlElement plain = TestData.Load("<saml:Attribute " + TestData.AssertionNamespaces + " AttributeName=\"mail\" AttributeNamespace=\"urn:x\"><saml:AttributeValue> a@example.com </saml:AttributeValue></saml:Attribute>");

                // With the registered serializer the value comes back as the child XmlElement
                // rather than as text.
                Assert.Equal("Policy", ((XmlElement)new SamlAttribute(xml).Values[0].Value).LocalName);
                // The unregistered mail attribute keeps its value as a string with its surrounding
                // spaces, so values are not trimmed.
                Assert.Equal(" a@example.com ", new SamlAttribute(plain).Values[0].Value);
            }
            finally
            {
                SamlAttribute.DeregisterAttributeValueSerializer("policy", null);
            }
        }

        [Fact]
        public void SubjectQueries_RoundTripTheirOwnParts()
        {
            // Both query kinds take the subject in the constructor and are round-tripped the same
            // way as the statements above.
            AuthenticationQuery authenticationQuery = new AuthenticationQuery(Alice());
            authenticationQuery.AuthenticationMethod = "urn:oasis:names:tc:SAML:1.0:am:password";
            AttributeQuery attributeQuery = new AttributeQuery(Alice());
            attributeQuery.Resource = "https://sp.example.com";
            attributeQuery.AttributeDesignators.Add(new AttributeDesignator("mail", "urn:x"));

            AuthenticationQuery parsedAuthentication = new AuthenticationQuery(TestData.Reload(AppendToNewDocument(authenticationQuery.ToXml)));
            AttributeQuery parsedAttribute = new AttributeQuery(TestData.Reload(AppendToNewDocument(attributeQuery.ToXml)));

            AssertAlice(parsedAuthentication.Subject);
            Assert.Equal(authenticationQuery.AuthenticationMethod, parsedAuthentication.AuthenticationMethod);
            AssertAlice(parsedAttribute.Subject);
            Assert.Equal("https://sp.example.com", parsedAttribute.Resource);
            Assert.Equal("mail", parsedAttribute.AttributeDesignators[0].AttributeName);
            // A query with no method set writes no AuthenticationMethod attribute at all.
            Assert.False(new AuthenticationQuery().ToXml(new XmlDocument()).HasAttribute("AuthenticationMethod"));
        }

        [Fact]
        public void Slip1_RespondWithAndAuthorizationDecisionQueryAreProtocolElements()
        {
            // RespondWith is written in the SAML 1 protocol namespace, not the assertion
            // namespace.
            XmlElement respondWith = new RespondWith("saml:AuthenticationStatement").ToXml(new XmlDocument());
            Assert.Equal(SAML.Saml1ProtocolNamespaceURI, respondWith.NamespaceURI);

            // The query is samlp-prefixed while its Action child stays in the assertion namespace,
            // which is how it must be read.
            XmlElement query = TestData.Load("<samlp:AuthorizationDecisionQuery " + TestData.ProtocolNamespaces + " Resource=\"r\"><saml:Action>GET</saml:Action></samlp:AuthorizationDecisionQuery>");
            Assert.True(AuthorizationDecisionQuery.IsValid(query));
            Assert.Equal("GET", new AuthorizationDecisionQuery(query).Actions[0].ActionValue);
            Assert.Equal(SAML.Saml1ProtocolNamespaceURI, new AuthorizationDecisionQuery(query).ToXml(new XmlDocument()).NamespaceURI);
            // The spaces around the element text are trimmed when the value is read.
            Assert.Equal("saml:AuthenticationStatement", new RespondWith(TestData.Load("<samlp:RespondWith " + TestData.ProtocolNamespaces + "> saml:AuthenticationStatement </samlp:RespondWith>")).Value);
            // A RespondWith in the assertion namespace is refused, so the reader checks the
            // namespace and not only the local name.
            Assert.Throws<SAMLSerializationException>(() => new RespondWith(TestData.Load("<saml:RespondWith " + TestData.AssertionNamespaces + "/>")));
        }

        [Fact]
        public void Slip2_AuthorizationDecisionQueryWithoutSubjectWritesNoSubject()
        {
            // No subject is set, so the action must be the only child written.
            AuthorizationDecisionQuery query = new AuthorizationDecisionQuery();
            query.Resource = "https://sp.example.com/report";
            query.Actions.Add(new SamlAction(null, "GET"));

            XmlElement xml = query.ToXml(new XmlDocument());

            Assert.Equal("Action", ((XmlElement)xml.FirstChild).LocalName);
            Assert.Equal(1, xml.ChildNodes.Count);
        }

        [Fact]
        public void Slip3_FindSearchesTheGivenElementAndItsDescendantsOnly()
        {
            // Response and Assertion are siblings under one root, so a search from the Response
            // must not reach the assertion.
            XmlElement root = TestData.Load("<root><samlp:Response " + TestData.ProtocolNamespaces + "/><saml:Assertion " + TestData.AssertionNamespaces + " AssertionID=\"_a1\"/></root>");

            Assert.Empty(Assertion.Find((XmlElement)root.FirstChild));

            // The assertion itself is found, and its signature test ends at the licence check.
            TypeInitializationException exception = Assert.Throws<TypeInitializationException>(() => Assertion.Find((XmlElement)root.LastChild));
            Assert.IsType<SAMLLicenseException>(exception.InnerException);
        }

        /// <summary>
        /// Takes a ToXml method so that the element is created by the document it will belong to.
        /// Appending it to the empty document makes it the DocumentElement, which Reload needs
        /// because it serializes the owner document.
        /// </summary>
        private static XmlElement AppendToNewDocument(Func<XmlDocument, XmlElement> toXml)
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.AppendChild(toXml(xmlDocument));
            return xmlDocument.DocumentElement;
        }
    }
}
