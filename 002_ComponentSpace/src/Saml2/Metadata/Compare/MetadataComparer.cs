/*
 * Compares two parsed SAML metadata trees and reports the differences as a flat list of
 * MetadataChange records. Each record carries a change type, the element context, and the old and
 * new values as strings. The public overloads walk down from an entities descriptor through nested
 * entities descriptors, entity descriptors and IdP or SP SSO descriptors. The private overloads
 * finish with key descriptors, their X.509 certificates and service endpoints. Child collections
 * are paired by position, and a collection whose counts differ yields one count record with no
 * look inside it. Each overload builds its own list, which its caller appends, so records appear
 * in traversal order.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace ComponentSpace.Saml2.Metadata.Compare
{
  /// <summary>
  /// A component that compares two instances of SAML metadata.
  /// </summary>
  /// <remarks>
  /// The metadata can be from local or remote entities.
  /// </remarks>
  public class MetadataComparer : IMetadataComparer
  {
    /// <summary>
    /// Compare metadata changes.
    /// </summary>
    /// <param name="oldEntitiesDescriptor">The old metadata.</param>
    /// <param name="newEntitiesDescriptor">The new metadata.</param>
    /// <returns>The metadata changes.</returns>
    public virtual IList<MetadataChange> CompareMetadata(EntitiesDescriptor oldEntitiesDescriptor, EntitiesDescriptor newEntitiesDescriptor)
    {
      // Every overload starts a fresh list and appends the results of deeper calls with AddRange,
      // so the returned list is depth-first in element order. Both arguments must be non-null,
      // because their collections are read without checks.
      List<MetadataChange> changes = new List<MetadataChange>();

      // When the counts differ, pairing children by position would be meaningless. Only one
      // ItemCountChanged record is added, with the two counts as text, for example OldMetadata "2"
      // and NewMetadata "3", and none of the nested descriptors are compared.
      if (oldEntitiesDescriptor.EntitiesDescriptors.Count != newEntitiesDescriptor.EntitiesDescriptors.Count)
      {
        changes.Add(new MetadataChange
        {
          ChangeType = MetadataChangeType.ItemCountChanged,
          Context = MetadataChangeContext.EntitiesDescriptor,
          OldMetadata = oldEntitiesDescriptor.EntitiesDescriptors.Count.ToString(),
          NewMetadata = newEntitiesDescriptor.EntitiesDescriptors.Count.ToString()
        });
      }
      else
      {
        // With equal counts, the i-th old child is compared with the i-th new child. Matching is
        // by position, not by entity ID, so swapping two otherwise identical children reports
        // changes at both positions. The call goes through this public virtual overload, so nested
        // entities descriptors are handled by this same method and by any override of it.
        for (int i = 0; i < oldEntitiesDescriptor.EntitiesDescriptors.Count; i++)
        {
          changes.AddRange(CompareMetadata(oldEntitiesDescriptor.EntitiesDescriptors[i], newEntitiesDescriptor.EntitiesDescriptors[i]));
        }
      }

      // Direct entity descriptors are checked separately from nested entities descriptors, so a
      // count change in one collection does not stop the comparison of the other.
      if (oldEntitiesDescriptor.EntityDescriptors.Count != newEntitiesDescriptor.EntityDescriptors.Count)
      {
        changes.Add(new MetadataChange
        {
          ChangeType = MetadataChangeType.ItemCountChanged,
          Context = MetadataChangeContext.EntityDescriptor,
          OldMetadata = oldEntitiesDescriptor.EntityDescriptors.Count.ToString(),
          NewMetadata = newEntitiesDescriptor.EntityDescriptors.Count.ToString()
        });
      }
      else
      {
        for (int i = 0; i < oldEntitiesDescriptor.EntityDescriptors.Count; i++)
        {
          changes.AddRange(CompareMetadata(oldEntitiesDescriptor.EntityDescriptors[i], newEntitiesDescriptor.EntityDescriptors[i]));
        }
      }

      // An empty list means no difference was found in any of the parts this method and its
      // callees compare.
      return changes;
    }

    /// <summary>
    /// Compare metadata changes.
    /// </summary>
    /// <param name="oldEntityDescriptor">The old metadata.</param>
    /// <param name="newEntityDescriptor">The new metadata.</param>
    /// <returns>The metadata changes.</returns>
    public virtual IList<MetadataChange> CompareMetadata(EntityDescriptor oldEntityDescriptor, EntityDescriptor newEntityDescriptor)
    {
      // Changes from the entity ID check and from both role collections are gathered into this one
      // list.
      List<MetadataChange> changes = new List<MetadataChange>();

      // An entity ID change is recorded but does not end the comparison; the roles below are still
      // compared pairwise.
      if (oldEntityDescriptor.EntityID.Uri != newEntityDescriptor.EntityID.Uri)
      {
        changes.Add(new MetadataChange
        {
          ChangeType = MetadataChangeType.EntityIdChanged,
          Context = MetadataChangeContext.EntityDescriptor,
          OldMetadata = oldEntityDescriptor.EntityID.Uri,
          NewMetadata = newEntityDescriptor.EntityID.Uri
        });
      }

      if (oldEntityDescriptor.IdpSsoDescriptors.Count != newEntityDescriptor.IdpSsoDescriptors.Count)
      {
        changes.Add(new MetadataChange
        {
          ChangeType = MetadataChangeType.ItemCountChanged,
          Context = MetadataChangeContext.IDPSSODescriptor,
          OldMetadata = oldEntityDescriptor.IdpSsoDescriptors.Count.ToString(),
          NewMetadata = newEntityDescriptor.IdpSsoDescriptors.Count.ToString()
        });
      }
      else
      {
        for (int i = 0; i < oldEntityDescriptor.IdpSsoDescriptors.Count; i++)
        {
          changes.AddRange(CompareMetadata(oldEntityDescriptor.IdpSsoDescriptors[i], newEntityDescriptor.IdpSsoDescriptors[i]));
        }
      }

      // IdP and SP roles are compared independently, so an entity whose IdP count changed still
      // has its SP roles compared when their counts match.
      if (oldEntityDescriptor.SpSsoDescriptors.Count != newEntityDescriptor.SpSsoDescriptors.Count)
      {
        changes.Add(new MetadataChange
        {
          ChangeType = MetadataChangeType.ItemCountChanged,
          Context = MetadataChangeContext.SPSSODescriptor,
          OldMetadata = oldEntityDescriptor.SpSsoDescriptors.Count.ToString(),
          NewMetadata = newEntityDescriptor.SpSsoDescriptors.Count.ToString()
        });
      }
      else
      {
        for (int i = 0; i < oldEntityDescriptor.SpSsoDescriptors.Count; i++)
        {
          changes.AddRange(CompareMetadata(oldEntityDescriptor.SpSsoDescriptors[i], newEntityDescriptor.SpSsoDescriptors[i]));
        }
      }

      return changes;
    }

    /// <summary>
    /// Compare metadata changes.
    /// </summary>
    /// <param name="oldIdpSsoDescriptor">The old metadata.</param>
    /// <param name="newIdpSsoDescriptor">The new metadata.</param>
    /// <returns>The metadata changes.</returns>
    public virtual IList<MetadataChange> CompareMetadata(IdpSsoDescriptor oldIdpSsoDescriptor, IdpSsoDescriptor newIdpSsoDescriptor)
    {
      List<MetadataChange> changes = new List<MetadataChange>();

      // If the key descriptor counts differ, one count record is added with the KeyDescriptor
      // context, and the certificates inside are not inspected.
      if (oldIdpSsoDescriptor.KeyDescriptors.Count != newIdpSsoDescriptor.KeyDescriptors.Count)
      {
        changes.Add(new MetadataChange
        {
          ChangeType = MetadataChangeType.ItemCountChanged,
          Context = MetadataChangeContext.KeyDescriptor,
          OldMetadata = oldIdpSsoDescriptor.KeyDescriptors.Count.ToString(),
          NewMetadata = newIdpSsoDescriptor.KeyDescriptors.Count.ToString()
        });
      }
      else
      {
        for (int i = 0; i < oldIdpSsoDescriptor.KeyDescriptors.Count; i++)
        {
          changes.AddRange(CompareMetadata(oldIdpSsoDescriptor.KeyDescriptors[i], newIdpSsoDescriptor.KeyDescriptors[i]));
        }
      }

      // The flag's value can be absent. The null checks keep an absent value as null in the change
      // record, so a change between unset and set shows null on one side.
      if (oldIdpSsoDescriptor.WantAuthnRequestsSigned != newIdpSsoDescriptor.WantAuthnRequestsSigned)
      {
        changes.Add(new MetadataChange
        {
          ChangeType = MetadataChangeType.WantAuthnRequestsSignedChanged,
          Context = MetadataChangeContext.IDPSSODescriptor,
          OldMetadata = oldIdpSsoDescriptor.WantAuthnRequestsSigned == null ? null : oldIdpSsoDescriptor.WantAuthnRequestsSigned.ToString(),
          NewMetadata = newIdpSsoDescriptor.WantAuthnRequestsSigned == null ? null : newIdpSsoDescriptor.WantAuthnRequestsSigned.ToString()
        });
      }

      // The single sign-on, single logout and artifact resolution collections all follow the same
      // rule. A count change yields one record; equal counts compare endpoints by position through
      // the private overloads, which supply the matching context.
      if (oldIdpSsoDescriptor.SingleSignOnServices.Count != newIdpSsoDescriptor.SingleSignOnServices.Count)
      {
        changes.Add(new MetadataChange
        {
          ChangeType = MetadataChangeType.ItemCountChanged,
          Context = MetadataChangeContext.SingleSignOnService,
          OldMetadata = oldIdpSsoDescriptor.SingleSignOnServices.Count.ToString(),
          NewMetadata = newIdpSsoDescriptor.SingleSignOnServices.Count.ToString()
        });
      }
      else
      {
        for (int i = 0; i < oldIdpSsoDescriptor.SingleSignOnServices.Count; i++)
        {
          changes.AddRange(CompareMetadata(oldIdpSsoDescriptor.SingleSignOnServices[i], newIdpSsoDescriptor.SingleSignOnServices[i]));
        }
      }

      if (oldIdpSsoDescriptor.SingleLogoutServices.Count != newIdpSsoDescriptor.SingleLogoutServices.Count)
      {
        changes.Add(new MetadataChange
        {
          ChangeType = MetadataChangeType.ItemCountChanged,
          Context = MetadataChangeContext.SingleLogoutService,
          OldMetadata = oldIdpSsoDescriptor.SingleLogoutServices.Count.ToString(),
          NewMetadata = newIdpSsoDescriptor.SingleLogoutServices.Count.ToString()
        });
      }
      else
      {
        for (int i = 0; i < oldIdpSsoDescriptor.SingleLogoutServices.Count; i++)
        {
          changes.AddRange(CompareMetadata(oldIdpSsoDescriptor.SingleLogoutServices[i], newIdpSsoDescriptor.SingleLogoutServices[i]));
        }
      }

      if (oldIdpSsoDescriptor.ArtifactResolutionServices.Count != newIdpSsoDescriptor.ArtifactResolutionServices.Count)
      {
        changes.Add(new MetadataChange
        {
          ChangeType = MetadataChangeType.ItemCountChanged,
          Context = MetadataChangeContext.ArtifactResolutionService,
          OldMetadata = oldIdpSsoDescriptor.ArtifactResolutionServices.Count.ToString(),
          NewMetadata = newIdpSsoDescriptor.ArtifactResolutionServices.Count.ToString()
        });
      }
      else
      {
        for (int i = 0; i < oldIdpSsoDescriptor.ArtifactResolutionServices.Count; i++)
        {
          changes.AddRange(CompareMetadata(oldIdpSsoDescriptor.ArtifactResolutionServices[i], newIdpSsoDescriptor.ArtifactResolutionServices[i]));
        }
      }

      return changes;
    }

    /// <summary>
    /// Compare metadata changes.
    /// </summary>
    /// <param name="oldSpSsoDescriptor">The old metadata.</param>
    /// <param name="newSpSsoDescriptor">The new metadata.</param>
    /// <returns>The metadata changes.</returns>
    public virtual IList<MetadataChange> CompareMetadata(SpSsoDescriptor oldSpSsoDescriptor, SpSsoDescriptor newSpSsoDescriptor)
    {
      List<MetadataChange> changes = new List<MetadataChange>();

      // SP descriptors repeat the IdP pattern, with assertion consumer services in place of single
      // sign-on services and WantAssertionsSigned in place of WantAuthnRequestsSigned.
      if (oldSpSsoDescriptor.KeyDescriptors.Count != newSpSsoDescriptor.KeyDescriptors.Count)
      {
        changes.Add(new MetadataChange
        {
          ChangeType = MetadataChangeType.ItemCountChanged,
          Context = MetadataChangeContext.KeyDescriptor,
          OldMetadata = oldSpSsoDescriptor.KeyDescriptors.Count.ToString(),
          NewMetadata = newSpSsoDescriptor.KeyDescriptors.Count.ToString()
        });
      }
      else
      {
        for (int i = 0; i < oldSpSsoDescriptor.KeyDescriptors.Count; i++)
        {
          changes.AddRange(CompareMetadata(oldSpSsoDescriptor.KeyDescriptors[i], newSpSsoDescriptor.KeyDescriptors[i]));
        }
      }

      if (oldSpSsoDescriptor.WantAssertionsSigned != newSpSsoDescriptor.WantAssertionsSigned)
      {
        changes.Add(new MetadataChange
        {
          ChangeType = MetadataChangeType.WantAssertionsSignedChanged,
          Context = MetadataChangeContext.SPSSODescriptor,
          OldMetadata = oldSpSsoDescriptor.WantAssertionsSigned == null ? null : oldSpSsoDescriptor.WantAssertionsSigned.ToString(),
          NewMetadata = newSpSsoDescriptor.WantAssertionsSigned == null ? null : newSpSsoDescriptor.WantAssertionsSigned.ToString()
        });
      }

      if (oldSpSsoDescriptor.AssertionConsumerServices.Count != newSpSsoDescriptor.AssertionConsumerServices.Count)
      {
        changes.Add(new MetadataChange
        {
          ChangeType = MetadataChangeType.ItemCountChanged,
          Context = MetadataChangeContext.AssertionConsumerService,
          OldMetadata = oldSpSsoDescriptor.AssertionConsumerServices.Count.ToString(),
          NewMetadata = newSpSsoDescriptor.AssertionConsumerServices.Count.ToString()
        });
      }
      else
      {
        for (int i = 0; i < oldSpSsoDescriptor.AssertionConsumerServices.Count; i++)
        {
          changes.AddRange(CompareMetadata(oldSpSsoDescriptor.AssertionConsumerServices[i], newSpSsoDescriptor.AssertionConsumerServices[i]));
        }
      }

      if (oldSpSsoDescriptor.SingleLogoutServices.Count != newSpSsoDescriptor.SingleLogoutServices.Count)
      {
        changes.Add(new MetadataChange
        {
          ChangeType = MetadataChangeType.ItemCountChanged,
          Context = MetadataChangeContext.SingleLogoutService,
          OldMetadata = oldSpSsoDescriptor.SingleLogoutServices.Count.ToString(),
          NewMetadata = newSpSsoDescriptor.SingleLogoutServices.Count.ToString()
        });
      }
      else
      {
        for (int i = 0; i < oldSpSsoDescriptor.SingleLogoutServices.Count; i++)
        {
          changes.AddRange(CompareMetadata(oldSpSsoDescriptor.SingleLogoutServices[i], newSpSsoDescriptor.SingleLogoutServices[i]));
        }
      }

      if (oldSpSsoDescriptor.ArtifactResolutionServices.Count != newSpSsoDescriptor.ArtifactResolutionServices.Count)
      {
        changes.Add(new MetadataChange
        {
          ChangeType = MetadataChangeType.ItemCountChanged,
          Context = MetadataChangeContext.ArtifactResolutionService,
          OldMetadata = oldSpSsoDescriptor.ArtifactResolutionServices.Count.ToString(),
          NewMetadata = newSpSsoDescriptor.ArtifactResolutionServices.Count.ToString()
        });
      }
      else
      {
        for (int i = 0; i < oldSpSsoDescriptor.ArtifactResolutionServices.Count; i++)
        {
          changes.AddRange(CompareMetadata(oldSpSsoDescriptor.ArtifactResolutionServices[i], newSpSsoDescriptor.ArtifactResolutionServices[i]));
        }
      }

      return changes;
    }

    /// <summary>
    /// Compares one key descriptor pair: first its use value, then the X.509 certificates found in
    /// its key info. A changed use does not stop the certificate comparison, so one pair can yield
    /// both kinds of record.
    /// </summary>
    private IList<MetadataChange> CompareMetadata(KeyDescriptor oldKeyDescriptor, KeyDescriptor newKeyDescriptor)
    {
      List<MetadataChange> changes = new List<MetadataChange>();

      if (oldKeyDescriptor.Use != newKeyDescriptor.Use)
      {
        changes.Add(new MetadataChange
        {
          ChangeType = MetadataChangeType.KeyDescriptorUseChanged,
          Context = MetadataChangeContext.KeyDescriptor,
          OldMetadata = oldKeyDescriptor.Use,
          NewMetadata = newKeyDescriptor.Use
        });
      }

      // Each side's KeyInfo element is parsed into a certificate list before counting. The count
      // compared below is therefore of certificates, not of X509Data clauses; two certificates in
      // one clause or spread over two clauses count the same.
      IList<X509Certificate2> oldCertificates = GetCertificates(oldKeyDescriptor.KeyInfo);
      IList<X509Certificate2> newCertificates = GetCertificates(newKeyDescriptor.KeyInfo);

      if (oldCertificates.Count != newCertificates.Count)
      {
        changes.Add(new MetadataChange
        {
          ChangeType = MetadataChangeType.ItemCountChanged,
          Context = MetadataChangeContext.X509Certificate,
          OldMetadata = oldCertificates.Count.ToString(),
          NewMetadata = newCertificates.Count.ToString()
        });
      }
      else
      {
        // Certificates are paired by their order in the key info, so swapping two certificates
        // reports a change at each position.
        for (int i = 0; i < oldCertificates.Count; i++)
        {
          changes.AddRange(CompareCertificates(oldCertificates[i], newCertificates[i]));
        }
      }

      return changes;
    }

    /// <summary>
    /// Parses a KeyInfo XML element with the framework KeyInfo class and collects every certificate
    /// from each X509Data clause, in document order. Clauses of other kinds, such as key names or
    /// raw key values, are skipped, so a difference only in them produces no record.
    /// </summary>
    private IList<X509Certificate2> GetCertificates(XmlElement keyInfoElement)
    {
      List<X509Certificate2> certificates = new List<X509Certificate2>();

      KeyInfo keyInfo = new KeyInfo();
      keyInfo.LoadXml(keyInfoElement);

      // GetEnumerator with a type argument yields only clauses of that type, which is what makes
      // the cast below valid.
      var enumerator = keyInfo.GetEnumerator(typeof(KeyInfoX509Data));

      while (enumerator.MoveNext())
      {
        var keyInfoX509Data = (KeyInfoX509Data)enumerator.Current;

        // Certificates is an untyped collection, so the foreach casts each entry to
        // X509Certificate2.
        foreach (X509Certificate2 certificate in keyInfoX509Data.Certificates)
        {
          certificates.Add(certificate);
        }
      }

      return certificates;
    }

    /// <summary>
    /// Certificates are matched by thumbprint, a hash over the certificate's encoded bytes. Any
    /// change to the certificate itself counts, while the same certificate bytes always give the
    /// same thumbprint.
    /// </summary>
    private IList<MetadataChange> CompareCertificates(X509Certificate2 oldCertificate, X509Certificate2 newCertificate)
    {
      List<MetadataChange> changes = new List<MetadataChange>();

      if (oldCertificate.Thumbprint != newCertificate.Thumbprint)
      {
        // On a change, both certificates are reported in full as base64 of their DER export rather
        // than as thumbprints, so either certificate can be rebuilt from the record.
        changes.Add(new MetadataChange
        {
          ChangeType = MetadataChangeType.CertificateChanged,
          Context = MetadataChangeContext.X509Certificate,
          OldMetadata = System.Convert.ToBase64String(oldCertificate.Export(X509ContentType.Cert)),
          NewMetadata = System.Convert.ToBase64String(newCertificate.Export(X509ContentType.Cert))
        });
      }

      return changes;
    }

    /// <summary>
    /// These four wrappers only attach the context that names the endpoint kind; the comparison
    /// itself is shared by the indexed endpoint overload.
    /// </summary>
    private IList<MetadataChange> CompareMetadata(SingleSignOnService oldSingleSignOnService, SingleSignOnService newSingleSignOnService)
    {
      return CompareMetadata(MetadataChangeContext.SingleSignOnService, oldSingleSignOnService, newSingleSignOnService);
    }

    private IList<MetadataChange> CompareMetadata(AssertionConsumerService oldAssertionConsumerService, AssertionConsumerService newAssertionConsumerService)
    {
      return CompareMetadata(MetadataChangeContext.AssertionConsumerService, oldAssertionConsumerService, newAssertionConsumerService);
    }

    private IList<MetadataChange> CompareMetadata(SingleLogoutService oldSingleLogoutService, SingleLogoutService newSingleLogoutService)
    {
      return CompareMetadata(MetadataChangeContext.SingleLogoutService, oldSingleLogoutService, newSingleLogoutService);
    }

    private IList<MetadataChange> CompareMetadata(ArtifactResolutionService oldArtifactResolutionService, ArtifactResolutionService newArtifactResolutionService)
    {
      return CompareMetadata(MetadataChangeContext.ArtifactResolutionService, oldArtifactResolutionService, newArtifactResolutionService);
    }

    /// <summary>
    /// Compares an indexed endpoint. Location, binding and response location are checked first,
    /// then index and default flag, so base attribute changes precede index changes in the list.
    /// </summary>
    private IList<MetadataChange> CompareMetadata(MetadataChangeContext changeContext, IndexedEndpointType oldEndpoint, IndexedEndpointType newEndpoint)
    {
      List<MetadataChange> changes = new List<MetadataChange>();

      // The casts to EndpointType select the base overload. Without them, overload resolution
      // picks this same method again and the call recurses until the stack overflows.
      changes.AddRange(CompareMetadata(changeContext, (EndpointType)oldEndpoint, (EndpointType)newEndpoint));

      // Index and IsDefault are optional values read through Value, and an absent value is
      // reported as null. For example, an index going from unset to 0 gives OldMetadata null and
      // NewMetadata "0".
      if (oldEndpoint.Index != newEndpoint.Index)
      {
        changes.Add(new MetadataChange
        {
          ChangeType = MetadataChangeType.EndpointIndexChanged,
          Context = changeContext,
          OldMetadata = oldEndpoint.Index == null ? null : oldEndpoint.Index.Value.ToString(),
          NewMetadata = newEndpoint.Index == null ? null : newEndpoint.Index.Value.ToString()
        });
      }

      // The default flag is compared the same way, so unset and false count as different values
      // here.
      if(oldEndpoint.IsDefault != newEndpoint.IsDefault)
      {
        changes.Add(new MetadataChange
        {
          ChangeType = MetadataChangeType.EndpointDefaultFlagChanged,
          Context = changeContext,
          OldMetadata = oldEndpoint.IsDefault == null ? null : oldEndpoint.IsDefault.Value.ToString(),
          NewMetadata = newEndpoint.IsDefault == null ? null : newEndpoint.IsDefault.Value.ToString()
        });
      }

      return changes;
    }

    /// <summary>
    /// Compares the three attributes shared by every endpoint kind using plain inequality on their
    /// text. Values that differ only in case or by a trailing slash are reported as changed, and
    /// each differing attribute adds its own record.
    /// </summary>
    private IList<MetadataChange> CompareMetadata(MetadataChangeContext changeContext, EndpointType oldEndpoint, EndpointType newEndpoint)
    {
      List<MetadataChange> changes = new List<MetadataChange>();

      if (oldEndpoint.Location != newEndpoint.Location)
      {
        changes.Add(new MetadataChange
        {
          ChangeType = MetadataChangeType.EndpointLocationChanged,
          Context = changeContext,
          OldMetadata = oldEndpoint.Location,
          NewMetadata = newEndpoint.Location
        });
      }

      if (oldEndpoint.Binding != newEndpoint.Binding)
      {
        changes.Add(new MetadataChange
        {
          ChangeType = MetadataChangeType.EndpointBindingChanged,
          Context = changeContext,
          OldMetadata = oldEndpoint.Binding,
          NewMetadata = newEndpoint.Binding
        });
      }

      if (oldEndpoint.ResponseLocation != newEndpoint.ResponseLocation)
      {
        changes.Add(new MetadataChange
        {
          ChangeType = MetadataChangeType.EndpointResponseLocationChanged,
          Context = changeContext,
          OldMetadata = oldEndpoint.ResponseLocation,
          NewMetadata = newEndpoint.ResponseLocation
        });
      }

      return changes;
    }
  }
}
