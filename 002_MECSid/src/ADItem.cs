using System.Collections.Generic;

namespace MEC.Sid
{
  public class ADItem
  {
    /// <summary>
    /// Collections start empty so callers can add without a null check; the setters can still
    /// replace them with null.
    /// </summary>
    private List<string> emailAddresses = new List<string>();
    public List<string> EmailAddresses
    {
      get
      {
        return this.emailAddresses;
      }
      set
      {
        this.emailAddresses = value;
      }
    }
    public string Name { get; set; }
    public string SID { get; set; }
    public string RawSID
    {
      get
      {
        // Empty or whitespace SID gives an empty string instead of calling the conversion.
        return string.IsNullOrWhiteSpace(this.SID) ? string.Empty : GetSId.GetRawSID(this.SID);
      }
    }
    public string MSExchMasterAccountSID { get; set; }
    public string sAMAccountName { get; set; }
    public string DistinguishedName { get; set; }
    public string Domain
    {
      get
      {
        if (string.IsNullOrWhiteSpace(this.DistinguishedName))
          return string.Empty;
        // Skips past the first "DC=" (3 characters), so
        // "CN=Ann,OU=Staff,DC=corp,DC=example,DC=com" gives "corp,DC=example,DC=com", then
        // "corp.example.com". A name such as "CN=DC01" holds no "DC=", so it is not matched.
        // A path with no "DC=" gives IndexOf -1, so the substring starts at 2.
        int domainStart = this.DistinguishedName.IndexOf("DC=") + 3;
        return this.DistinguishedName.Substring(domainStart).Replace(",DC=", ".");
      }
    }
    private List<string> memberOfs = new List<string>();
    public List<string> MemberOfs
    {
      get
      {
        return this.memberOfs;
      }
      set
      {
        this.memberOfs = value;
      }
    }
    public string UserPrincipalName { get; set; }
    private List<GetSId.ObjectClassType> objectClasses = new List<GetSId.ObjectClassType>();
    public List<GetSId.ObjectClassType> ObjectClasses
    {
      get
      {
        return this.objectClasses;
      }
      set
      {
        this.objectClasses = value;
      }
    }
    public string DefaultNamingContext { get; set; }
    public string DisplayName { get; set; }
  }
}
