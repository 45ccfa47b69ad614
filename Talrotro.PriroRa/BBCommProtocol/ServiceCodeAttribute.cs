using System;

namespace Talrotro.PriroRa.BBCommProtocol
{
  /// <summary>
  /// Attribute used to specify the service code on a service or request class.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class|AttributeTargets.Struct|AttributeTargets.Interface, AllowMultiple=false)]
  public sealed class ServiceCodeAttribute : System.Attribute
  {
    /// <summary>
    /// Stores the enum's integer value, so both constructors set the same Code.
    /// </summary>
    public ServiceCodeAttribute(ServiceCode code) : this((int)code)
    {
    }

    public ServiceCodeAttribute(int code)
    {
      _serviceCode = code;
    }

    public int Code
    {
      get{return _serviceCode;}
    }

    private int _serviceCode;
  }
}
