namespace ComponentSpace.SAML2.Configuration
{
	/// <summary>
	/// Delegate for the configuration changed event.
	/// </summary>
	internal delegate void ConfigurationChangedEventHandler(object sender, ConfigurationChangedEventArgs e);
}
