/*
 * Combines a classic and a smart tick for one monitor, decoding both from one reader and exposing
 * each portion.
 */
using Talrotro.PriroRa.Util;

namespace Talrotro.PriroRa.DataServices
{
      internal class HybridTick : BaseTick
      {
          private ClassicTick _classicTick;
          private SmartTick   _smartTick;

          internal HybridTick( int monid, int type )
              : base()
          {
              this._monitorID = monid;
              this._tickType = (MetaData.TickType)type;
              this._isHybridTick = true;

              _classicTick = new ClassicTick(monid, type, true);
              // The smart portion always gets the fixed type 127; only the classic portion and
              // this object keep the caller's type.
              _smartTick = new SmartTick(monid, 127, true);
          }
          internal override void DecodeTick( HostOrderReader reader )
          {
              _classicTick.DecodeTick(reader);
              // Decodes from the same reader right after the classic portion, so the order of
              // these calls matters.
              _smartTick.DecodeTick(reader);
          }

          internal ClassicTick ClassicTickPortion { get { return _classicTick; } }
          internal SmartTick SmartTickPortion { get { return _smartTick; } }
      }
}
