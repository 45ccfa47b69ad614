/*
 * Lists the bar kinds Trade, Bid and Ask, numbered 0 to 2.
 */
namespace Talrotro.OfficeTools.DataModel
{
    public enum IntradayBarType
    {
        Trade = 0,
        Bid,
        Ask
    };
}
