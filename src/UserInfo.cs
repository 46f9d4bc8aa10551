/*
 * Holds who published an item and when, set once by the constructor and only readable afterwards.
 * A shared placeholder instance has DateTime.MinValue as its date and "Unknown" as user and
 * company.
 */
using System;

namespace LordaRex
{
  public class UserInfo
  {
    private DateTime publishedDate = DateTime.MinValue;
    private string publishedByUserName = string.Empty;
    private string publishedByCompany = string.Empty;

    public static UserInfo UnknownUser { get { return unknownUser; } }
    /// <summary>
    /// Created once and shared, so every read of UnknownUser returns the same instance.
    /// </summary>
    static UserInfo unknownUser = new UserInfo(DateTime.MinValue, "Unknown", "Unknown");

    public string PublishedByCompany { get { return publishedByCompany; } }
    public string PublishedByUserName { get { return publishedByUserName; } }
    public DateTime PublishedDate { get { return publishedDate; } }

    public UserInfo(DateTime pubDate, string usrName, string coName)
    {
      publishedDate = pubDate;
      publishedByUserName = usrName;
      publishedByCompany = coName;
    }
  }
}
