using System.Collections.Generic;

// Data for SSO receipt process handling
// Helper object.

internal class SSOReceiveData
{
  public bool isInResponseTo;
  public string partnerIdP;
  public string authnContext;
  public string userName;
  public IDictionary<string, string> attributes;
  public string targetUrl;

  public SSOReceiveData()
  {

  }
}
