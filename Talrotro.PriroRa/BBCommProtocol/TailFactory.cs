namespace Talrotro.PriroRa.BBCommProtocol
{
  /// <summary>
  ///  Factory class for Tail used to create deceendant Tail class's based on tail type.
  /// </summary>
  class TailFactory
  {
     /// <summary>
     /// Default constructor.
     /// </summary>
    internal TailFactory()
    {      
    }

    /// <summary>
    /// Method to create the actual Tail decendant class based on the tail type.
    /// Returns null for tail types that are not known.
    /// </summary>
    /// <param name="tailType"></param>
    /// <returns></returns>
    internal Tail CreateTailFromTailType (short tailType)
    {      
      // Unknown types return null; callers must handle that, for example by reading the tail as a
      // GenericTail.
      Tail newTail = null;

      switch (tailType)
      {
        case SerialNumberTail.TAIL_TYPE:      
          newTail = new SerialNumberTail();        
          break;

        case UserNumberTail.TAIL_TYPE:                 
          newTail = new UserNumberTail();
          break;

        case MacTail.TailType:
          newTail = new MacTail();
          break;

        case NodeTail.TAIL_TYPE:
          newTail = new NodeTail();
          break;

        default:
          break;
      }
      return newTail;
    }
  }
}
