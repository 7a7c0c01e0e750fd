using System;
using System.Collections.Generic;

namespace ComponentSpace.Saml2.Exceptions
{
  /// <summary>
  /// An exception raised when there was a schema validation error.
  /// </summary>
  public class SamlSchemaValidationException : SamlException
  {
    /// <summary>
    /// SAML schema validation exception.
    /// </summary>
    /// <param name="message">The message.</param>
    public SamlSchemaValidationException(string message) : base(message) { }

    /// <summary>
    /// SAML schema validation exception.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="errors">The schema validation errors.</param>
    /// <param name="warnings">The schema validation warnings.</param>
    public SamlSchemaValidationException(string message, IList<string> errors, IList<string> warnings) : base(message)
    {
      Errors = errors;
      Warnings = warnings;
    }

    /// <summary>
    /// SAML schema validation exception.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="innerException">The inner exception.</param>
    public SamlSchemaValidationException(string message, Exception innerException) : base(message, innerException) { }

    /// <summary>
    /// The schema validation errors.
    /// </summary>
    public IList<string> Errors { get; set; } = new List<string>();

    /// <summary>
    /// The schema validation warnings.
    /// </summary>
    public IList<string> Warnings { get; set; } = new List<string>();
  }
}
