/*
 * Defines the XML-serializable schema for subscription, desubscription and topic-resolution
 * exchanges. AtomicSubscriptionService is the root element, and each of its fields holds one kind
 * of request, response, result or loss notice. XmlSerializer emits only the fields that are
 * non-null. The other classes are the nested element types, all in the empty namespace. Array
 * fields marked XmlElement are written as repeated sibling elements rather than inside a wrapping
 * element.
 */
using System.Xml.Serialization;

namespace Talrotro.PriroRa.BBCommProtocol
{
  [XmlType(Namespace="")]
  [XmlRootAttribute(Namespace="", IsNullable=false)]
  public class  AtomicSubscriptionService
  {
    public SubscriptionRequest SubscriptionRequest;
    public DesubscriptionRequest DesubscriptionRequest;
    public DesubscriptionResponse DesubscriptionResponse;
    public DesubscriptionResult DesubscriptionResult;
    public SubscriptionResult SubscriptionResult;
    public ResultCode ResultCode;
    public SubscriptionResponse SubscriptionResponse;
    public SubscriptionLost SubscriptionLost;
    /// <summary>
    /// Result is a value type, so it is written only when ResultSpecified is true. XmlSerializer
    /// pairs the two by the NameSpecified convention and sets the flag on reading, while XmlIgnore
    /// keeps the flag itself out of the XML.
    /// </summary>
    public int Result;
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool ResultSpecified;
    public ResolveRequest ResolveRequest;
    public ResolveResult ResolveResult;
    public ResolveResponse ResolveResponse;

  }

  [XmlType(Namespace="")]
  public class  SubscriptionRequest
  {
    /// <summary>
    /// Each string becomes its own availableDataDictionaryList element, and a null array writes
    /// none.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute("availableDataDictionaryList")]
    public string[] availableDataDictionaryList;
    public bool downloadDataDictionary;
    public bool resolveRequired;
    [System.Xml.Serialization.XmlElementAttribute("topicStringList")]
    public string[] topicStringList;
  }

  [XmlType(Namespace="")]
  public class  ResolveRequest
  {
    [System.Xml.Serialization.XmlElementAttribute("topicStringList")]
    public string[] topicStringList;
  }

  [XmlType(Namespace="")]
  public class  ResolveResponse
  {
    [System.Xml.Serialization.XmlElementAttribute("resolveResult")]
    public ResolveResult[] resolveResult;

  }

  [XmlType(Namespace="")]
  public class  ResolveResult
  {
    public string topicString ;    
    public ResultCode responseCode;
    public string uniqueTopicString ;
  }

  [XmlType(Namespace="")]
  public class  ResultCode
  {
    public int result ;
    public string resultText ;
    public string sourceId ;
  }

  [XmlType(Namespace="")]
  public class  SubscriptionLost
  {
    [System.Xml.Serialization.XmlElementAttribute("subscriptionHandle")]
    public long[] subscriptionHandle;
    [System.Xml.Serialization.XmlElementAttribute("result")]
    public ResultCode[] result;
  }

  [XmlType(Namespace="")]
  public class  SubscriptionResponse
  {
    [System.Xml.Serialization.XmlElementAttribute("subscriptionResult")]
    public SubscriptionResult[] subscriptionResult;   
  }

  [XmlType(Namespace="")]
  public class  SubscriptionResult
  {
    public string uts ;    
    public ResultCode resultCode;
    /// <summary>
    /// A result carries two separate identifiers. DesubscriptionRequest and SubscriptionLost refer
    /// to subscriptions by handle, not by stream id.
    /// </summary>
    public long subscriptionStreamId ;
    public long subscriptionHandle ;
  }

  [XmlType(Namespace="")]
  public class  DesubscriptionRequest
  {
    [System.Xml.Serialization.XmlElementAttribute("subscriptionHandle")]
    public long[] subscriptionHandle;
  }

  [XmlType(Namespace="")]
  public class  DesubscriptionResponse
  {
    /// <summary>
    /// The element name is subscriptionHandle even though each item is a DesubscriptionResult. Each
    /// result is therefore read and written as a subscriptionHandle element with resultCode and
    /// subscriptionHandle children.
    /// </summary>
    [System.Xml.Serialization.XmlElementAttribute("subscriptionHandle")]
    public DesubscriptionResult[] desubscriptionResult;
  }

  [XmlType(Namespace="")]
  public class  DesubscriptionResult
  {    
    public ResultCode resultCode;
    public long subscriptionHandle ;
  }
}
