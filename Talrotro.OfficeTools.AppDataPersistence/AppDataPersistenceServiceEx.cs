namespace Talrotro.OfficeTools.AppDataPersistence
{
  using System;
  using System.Net;
  using System.Security.Permissions;
  using Talrotro.OfficeTools.AppDataPersistence.AppDataPersistenceWebSvc;

  /// <summary>Extended version of the class</summary>
  public sealed class AppDataPersistenceServiceEx : AppDataPersistenceService
  {
    /// <summary>Create a new instance of the service proxy</summary>
    [ReflectionPermission(SecurityAction.Assert, MemberAccess = true)]
    public AppDataPersistenceServiceEx()
    {
    }

    /// <summary>Override GetWebRequest to set default to no keep alive</summary>
    /// <param name="uri">The URI</param>
    /// <returns>The web request with the setting</returns>
    protected override WebRequest GetWebRequest(Uri uri)
    {
      WebRequest result = base.GetWebRequest(uri);
      // Only HTTP requests get these settings; any other request type is returned unchanged.
      if (result is HttpWebRequest request)
      {
        // Each call then opens a new connection instead of reusing a pooled one.
        request.KeepAlive = false;
        request.Headers.Add("X-Talrotro-Encoding", "true");
      }

      return result;
    }
  }
}
