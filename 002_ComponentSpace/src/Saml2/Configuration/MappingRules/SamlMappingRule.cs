#region Using directives

using ComponentSpace.Saml2.Assertions;

#endregion

namespace ComponentSpace.Saml2.Configuration.MappingRules;

/// <summary>
/// SAML mapping rule.
/// </summary>
public class SamlMappingRule : Entity
{
  #region Properties

  /// <summary>
  /// Gets or sets the mapping rule.
  /// </summary>
  public string Rule { get; set; }

  /// <summary>
  /// Gets or sets the name.
  /// </summary>
  public string Name { get; set; }

  /// <summary>
  /// Gets or sets the value.
  /// </summary>
  public string Value { get; set; }

  #endregion

  #region Methods

  /// <summary>
  /// Applies this rule to the specified user ID and attributes.
  /// </summary>
  /// <param name="userID">The user ID.</param>
  /// <param name="attributes">The attributes.</param>
  public void Apply(ref string userID, ref IList<SamlAttribute> attributes)
  {
    switch (Rule)
    {
      case SamlMappingRule.RuleNames.Clear:
        {
          ApplyClearRule(ref userID, ref attributes);
          break;
        }

      case SamlMappingRule.RuleNames.Constant:
        {
          ApplyConstantRule(ref userID, ref attributes);
          break;
        }

      case SamlMappingRule.RuleNames.Copy:
        {
          ApplyCopyRule(ref userID, ref attributes);
          break;
        }

      case SamlMappingRule.RuleNames.Keep:
        {
          ApplyKeepRule(ref userID, ref attributes);
          break;
        }

      case SamlMappingRule.RuleNames.Remove:
        {
          ApplyRemoveRule(ref userID, ref attributes);
          break;
        }

      case SamlMappingRule.RuleNames.Rename:
        {
          ApplyRenameRule(ref userID, ref attributes);
          break;
        }
    }
  }

  /// <summary>
  /// Clears the user ID and attribute values.
  /// </summary>
  /// <param name="userID">The user ID.</param>
  /// <param name="attributes">The attributes.</param>
  private void ApplyClearRule(ref string userID, ref IList<SamlAttribute> attributes)
  {
    userID = null;
    attributes = new List<SamlAttribute>();
  }

  /// <summary>
  /// If the name is empty, the user ID is set to the mapping rule value.
  /// If the name is not empty and the attribute does not exist, it is created with the constant value.
  /// If the attribute exists, its values are set to the constant value.
  /// If the value is empty, the attribute is cleared, if it exists.
  /// </summary>
  /// <param name="userID">The user ID.</param>
  /// <param name="attributes">The attributes.</param>
  private void ApplyConstantRule(ref string userID, ref IList<SamlAttribute> attributes)
  {
    if (string.IsNullOrEmpty(Name))
    {
      // Set the user ID.
      userID = Value;
    }
    else
    {
      if (string.IsNullOrEmpty(Value))
      {
        // Remove the attribute.

        if (attributes != null)
        {
          var attributesList = attributes.ToList();
          attributesList.RemoveAll(a => a.Name == Name || a.FriendlyName == Name);
          attributes = attributesList;
        }
      }
      else
      {
        if (attributes == null)
        {
          attributes = new List<SamlAttribute>();
        }

        // Does the attribute already exist?
        if (attributes.Count(a => (a.Name == Name || a.FriendlyName == Name)) > 0)
        {
          // Modify attribute values.
          foreach (var attribute in attributes.Where(a => (a.Name == Name || a.FriendlyName == Name)))
          {
            attribute.AttributeValues = new List<AttributeValue> { new AttributeValue(Value) };
          }
        }
        else
        {
          attributes.Add(new SamlAttribute(Name, Value));
        }
      }
    }
  }

  /// <summary>
  /// If the name is empty, the user ID is set to the value of the specified attribute.
  /// If the name is not empty and the value is empty, the user ID is copied to the attribute.
  /// If the name is not empty and the value is not empty and the attribute specified by the value exists, the named attribute is replaced by a copy of it.
  /// </summary>
  /// <param name="userID">The user ID.</param>
  /// <param name="attributes">The attributes.</param>
  private void ApplyCopyRule(ref string userID, ref IList<SamlAttribute> attributes)
  {
    List<SamlAttribute> attributesList;

    if (attributes != null)
    {
      attributesList = attributes.ToList();
    }
    else
    {
      attributesList = new List<SamlAttribute>();
    }

    if (string.IsNullOrEmpty(Name))
    {
      // Get the user ID from the attribute value.
      var attribute = attributesList.SingleOrDefault(a => a.Name == Value || a.FriendlyName == Value);
      userID = attribute != null ? attribute.ToString() : null;
    }
    else
    {
      if (string.IsNullOrEmpty(Value))
      {
        if (!string.IsNullOrEmpty(userID))
        {
          // Does the attribute already exist?
          if (attributesList.Count(a => (a.Name == Name || a.FriendlyName == Name)) > 0)
          {
            // Modify attribute values.
            foreach (var attribute in attributesList.Where(a => (a.Name == Name || a.FriendlyName == Name)))
            {
              attribute.AttributeValues = new List<AttributeValue> { new AttributeValue(userID )};
            }
          }
          else
          {
            attributesList.Add(new SamlAttribute(Name, userID));
          }
        }
      }
      else
      {
        if (attributesList.Count(a => a.Name == Value || a.FriendlyName == Value) > 0)
        {
          attributesList.RemoveAll(a => a.Name == Name || a.FriendlyName == Name);

          foreach (var attribute in attributesList.Where(a => a.Name == Value || a.FriendlyName == Value).ToList())
          {
            attributesList.Add(new SamlAttribute { Name = Name, AttributeValues = attribute.AttributeValues });
          }
        }
      }
    }

    attributes = attributesList;
  }

  /// <summary>
  /// Keeps the specified attributes.
  /// </summary>
  /// <param name="userID">The user ID.</param>
  /// <param name="attributes">The attributes.</param>
  private void ApplyKeepRule(ref string userID, ref IList<SamlAttribute> attributes)
  {
    List<SamlAttribute> attributesList = new List<SamlAttribute>();

    if (!string.IsNullOrEmpty(Name))
    {
      if (attributes != null)
      {
        var attributeNames = Name.Split(',').Select(n => n.Trim()).ToDictionary(n => n, n => n);

        foreach (SamlAttribute attribute in attributes)
        {
          if ((attribute.Name != null && attributeNames.ContainsKey(attribute.Name))
              || (attribute.FriendlyName != null && attributeNames.ContainsKey(attribute.FriendlyName)))
          {
            attributesList.Add(attribute);
          }
        }
      }
    }

    attributes = attributesList;
  }

  /// <summary>
  /// If the name is empty, the user ID is cleared.
  /// If the name is not empty and the attribute exists, it is removed.
  /// </summary>
  /// <param name="userID">The user ID.</param>
  /// <param name="attributes">The attributes.</param>
  private void ApplyRemoveRule(ref string userID, ref IList<SamlAttribute> attributes)
  {
    if (string.IsNullOrEmpty(Name))
    {
      userID = null;
    }
    else
    {
      if (attributes != null)
      {
        var attributesList = attributes.ToList();

        foreach (var attributeName in Name.Split(',').Select(n => n.Trim()))
        {
          attributesList.RemoveAll(a => a.Name == attributeName || a.FriendlyName == attributeName);
        }

        attributes = attributesList;
      }
    }
  }

  /// <summary>
  /// If the name is empty, the user ID is set to the attribute specified by the value and the attribute is removed.
  /// If the name is not empty and the value is empty, the attribute is renamed. If the user ID is set and the attribute
  /// doesn't exist, the attribute is added. In this case, the user ID is cleared.
  /// If the name is not empty and the value is not empty, the attribute is renamed.
  /// </summary>
  /// <param name="userID">The user ID.</param>
  /// <param name="attributes">The attributes.</param>
  private void ApplyRenameRule(ref string userID, ref IList<SamlAttribute> attributes)
  {
    List<SamlAttribute> attributesList;

    if (attributes != null)
    {
      attributesList = attributes.ToList();
    }
    else
    {
      attributesList = new List<SamlAttribute>();
    }

    if (string.IsNullOrEmpty(Name))
    {
      // Get the user ID from the attribute value.
      var attribute = attributesList.SingleOrDefault(a => a.Name == Value || a.FriendlyName == Value);
      userID = attribute != null ? attribute.ToString() : null;

      // Remove the attribute from the attribute list.
      attributesList.RemoveAll(a => a.Name == Value || a.FriendlyName == Value);
    }
    else
    {
      if (string.IsNullOrEmpty(Value))
      {
        if (string.IsNullOrEmpty(userID))
        {
          // Remove the attribute.
          attributesList.RemoveAll(a => a.Name == Name || a.FriendlyName == Name);
        }
        else
        {
          // Does the attribute already exist?
          if (attributesList.Count(a => (a.Name == Name || a.FriendlyName == Name)) > 0)
          {
            // Modify attribute values.
            foreach (var attribute in attributesList.Where(a => (a.Name == Name || a.FriendlyName == Name)))
            {
              attribute.AttributeValues = new List<AttributeValue> { new AttributeValue(userID) };
            }
          }
          else
          {
            attributesList.Add(new SamlAttribute(Name, userID));
          }

          userID = null;
        }
      }
      else
      {
        attributesList.RemoveAll(a => a.Name == Name || a.FriendlyName == Name);

        foreach (var attribute in attributesList.Where(a => a.Name == Value || a.FriendlyName == Value))
        {
          attribute.Name = Name;
        }
      }
    }

    attributes = attributesList;
  }

  #endregion

  #region Nested type: RuleNames

  /// <summary>
  /// Mapping rule names.
  /// </summary>
  public static class RuleNames
  {
    public const string Clear = "Clear";
    public const string Constant = "Constant";
    public const string Copy = "Copy";
    public const string Keep = "Keep";
    public const string Remove = "Remove";
    public const string Rename = "Rename";
  }

  #endregion
}
